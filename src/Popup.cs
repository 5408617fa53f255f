using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A popup shown in front of the main camera. Close slides it up out of view and destroys it.
/// </summary>
public class Popup : MonoBehaviour
{
	public static int count = 0;

	public Camera cam;
	public bool allowRemove = false;

	bool closed = false;
	List<BaseAction> m_actions = new List<BaseAction>();

	void Awake()
	{
		count++;
	}

	void Start()
	{
		cam = Camera.main;
		Vector3 pos = cam.transform.position;
		pos.z = transform.position.z;
		transform.position = pos;
	}

	void Update()
	{
		BaseAction.UpdateActionsPaused(m_actions);
	}

	void OnDestroy()
	{
		count--;
	}

	public void Close()
	{
		if (allowRemove)
		{
			ForceClose();
		}
	}

	/// <summary>
	/// Closes even when allowRemove is off; OnClose goes to the object's scripts at once.
	/// </summary>
	public void ForceClose()
	{
		if (closed) return;
		closed = true;

		Vector3 target = transform.localPosition;
		target.y += 10;

		ActionSequence slideOut = new ActionSequence();
		slideOut.AddAction(new EaseSineInAction(new ActionMoveTo(gameObject, target, 0.3f)));
		slideOut.AddAction(new ActionRemoveSelf(gameObject));
		m_actions.Add(slideOut);

		gameObject.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
	}
}
