using UnityEngine;

/// <summary>
/// Turns the local rotation by the given degrees about z.
/// </summary>
public class ActionRotateBy : BaseAction
{
	GameObject mObject;
	float mDegrees;
	Quaternion mStart;
	bool mStarted = false;

	public ActionRotateBy(GameObject go, float degrees, float seconds) : base(seconds)
	{
		mObject = go;
		mDegrees = degrees;
	}

	public override void Step(float t)
	{
		if (!mStarted)
		{
			mStarted = true;
			mStart = mObject.transform.localRotation;
		}
		mObject.transform.localRotation = mStart * Quaternion.Euler(0, 0, mDegrees * t);
	}
}
