using UnityEngine;

/// <summary>
/// Trigger that strips the player's power-ups on contact.
/// </summary>
public class Gate : StaticCollider {
	
	// Use this for initialization
	void Start () {
		if (!init) {
			init = true;			
	        // The rect is 7/6 wide, centred on x, and 10/3 tall, rising from the gate's position.
	        mRect = new Rect(transform.position.x - 7f/12f, transform.position.y, 7f/6f, 10f/3f);
		}
	}
	
	public override void OnHit(Player player) {
		player.RemovePowerups();
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Deactivates once it leaves the camera view.
	/// </summary>
	void OnBecameInvisible() {
		gameObject.SetActive(false);
	}
}
