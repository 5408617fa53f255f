/// <summary>
/// Reaches the end and bounces back on it three times, each bounce lower.
/// </summary>
public class EaseBounceOutAction : BaseAction
{
	BaseAction mAction;

	public EaseBounceOutAction(BaseAction action) : base(action.duration)
	{
		mAction = action;
	}

	public override void Step(float t)
	{
		if (t < 1 / 2.75f)
		{
			t = 7.5625f * t * t;
		}
		else if (t < 2 / 2.75f)
		{
			t -= 1.5f / 2.75f;
			t = 7.5625f * t * t + 0.75f;
		}
		else if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			t = 7.5625f * t * t + 0.9375f;
		}
		else
		{
			t -= 2.625f / 2.75f;
			t = 7.5625f * t * t + 0.984375f;
		}
		mAction.Step(t);
	}
}
