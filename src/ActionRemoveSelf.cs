using UnityEngine;

/// <summary>
/// Destroys the object at once.
/// </summary>
public class ActionRemoveSelf : BaseAction
{
	GameObject mObject;

	public ActionRemoveSelf(GameObject go) : base(0)
	{
		mObject = go;
	}

	public override void Step(float t)
	{
		Object.Destroy(mObject);
	}
}
