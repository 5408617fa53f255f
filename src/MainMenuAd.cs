/*
 * Slides this object in from 5 units right of a point on the target, after a delay, using a
 * bounce-eased move that Update advances each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenuAd : MonoBehaviour {

    public Transform target;
    public Vector3 targetLocalPosition;
    public float duration = 1f;
    public float startDelay = 1.5f;
    private List<BaseAction> actions = new List<BaseAction>();

    // Use this for initialization
    void Awake () {
        // Start runs only once something re-enables the object.
        gameObject.SetActive(false);
    }
	
    void Start () {
        Vector3 p = target.TransformPoint(targetLocalPosition);
        transform.position = p + Vector3.right * 5f;

        Invoke("MoveToTargetPosition", startDelay);
    }
	
	// Update is called once per frame
	void Update () {
        BaseAction.UpdateActions(actions);
	}

    void MoveToTargetPosition () {
        // Clearing keeps a repeated call from running two moves at once.
        actions.Clear();
        ActionMoveTo m = new ActionMoveTo(gameObject, targetLocalPosition, duration);
        EaseBounceOutAction e = new EaseBounceOutAction(m);
        actions.Add(e);
	}
}
