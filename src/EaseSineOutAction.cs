/*
 * Eases the inner action out: a fast start, so 0.5 maps to about 0.71.
 */
using UnityEngine;

public class EaseSineOutAction : BaseAction
{
	BaseAction mAction;

	public EaseSineOutAction(BaseAction action) : base(action.duration)
	{
		mAction = action;
	}

	public override void Step(float t)
	{
		mAction.Step(Mathf.Sin(t * Mathf.PI * 0.5f));
	}
}
