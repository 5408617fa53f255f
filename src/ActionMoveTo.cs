using UnityEngine;

/// <summary>
/// Moves the local position from where it is at the first step to the target.
/// </summary>
public class ActionMoveTo : BaseAction
{
	GameObject mObject;
	Vector3 mTarget;
	Vector3 mStart;
	bool mStarted = false;

	public ActionMoveTo(GameObject go, Vector3 target, float seconds) : base(seconds)
	{
		mObject = go;
		mTarget = target;
	}

	public override void Step(float t)
	{
		if (!mStarted)
		{
			mStarted = true;
			mStart = mObject.transform.localPosition;
		}
		mObject.transform.localPosition = MyMath.Vector3LerpFast(mStart, mTarget, t);
	}
}
