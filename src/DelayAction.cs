/// <summary>
/// Waits the given seconds, then runs the action.
/// </summary>
public class DelayAction : BaseAction
{
	BaseAction mAction;
	float mDelay;

	public DelayAction(BaseAction action, float seconds) : base(seconds + action.duration)
	{
		mAction = action;
		mDelay = seconds;
	}

	public override void Step(float t)
	{
		float time = t * duration - mDelay;
		if (t >= 1)
		{
			mAction.Step(1);
		}
		else if (time >= 0 && mAction.duration > 0)
		{
			mAction.Step(time / mAction.duration);
		}
	}
}
