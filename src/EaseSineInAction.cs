/*
 * Eases the inner action in: a slow start, so 0.5 maps to about 0.29.
 */
using UnityEngine;

public class EaseSineInAction : BaseAction
{
	BaseAction mAction;

	public EaseSineInAction(BaseAction action) : base(action.duration)
	{
		mAction = action;
	}

	public override void Step(float t)
	{
		mAction.Step(1 - Mathf.Cos(t * Mathf.PI * 0.5f));
	}
}
