using System.Collections.Generic;

/// <summary>
/// Runs its actions one after another; each one is stepped to its end before the next starts.
/// </summary>
public class ActionSequence : BaseAction
{
	List<BaseAction> mActions = new List<BaseAction>();
	int mIndex = 0;
	float mStart = 0;

	public ActionSequence() : base(0)
	{
	}

	public void AddAction(BaseAction action)
	{
		mActions.Add(action);
		duration += action.duration;
	}

	public override void Step(float t)
	{
		float time = t * duration;
		while (mIndex < mActions.Count)
		{
			BaseAction a = mActions[mIndex];
			if (t < 1 && time < mStart + a.duration)
			{
				a.Step((time - mStart) / a.duration);
				return;
			}
			a.Step(1);
			mStart += a.duration;
			mIndex++;
		}
	}
}
