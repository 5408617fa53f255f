/*
 * Destroys the object at once, with all its behaviour coming from ActionRemoveSelf.
 */
using UnityEngine;

public class ActionDestroy : ActionRemoveSelf
{
	public ActionDestroy(GameObject go) : base(go)
	{
	}
}
