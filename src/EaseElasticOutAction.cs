using UnityEngine;

/// <summary>
/// Overshoots and springs back to the end; period is the length of one swing in progress units.
/// </summary>
public class EaseElasticOutAction : BaseAction
{
	BaseAction mAction;
	float mPeriod;

	public EaseElasticOutAction(BaseAction action, float period) : base(action.duration)
	{
		mAction = action;
		mPeriod = period;
	}

	public override void Step(float t)
	{
		if (t > 0 && t < 1)
		{
			t = (float)System.Math.Pow(2, -10 * t) * Mathf.Sin((t - mPeriod / 4) * Mathf.PI * 2 / mPeriod) + 1;
		}
		mAction.Step(t);
	}
}
