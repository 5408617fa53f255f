using UnityEngine;

/// <summary>
/// Keeps its camera on the player's x and y.
/// </summary>
public class CameraFollow : MonoBehaviour
{
	public Player player;

	void Update()
	{
		Vector3 p = player.transform.position;
		transform.position = new Vector3(p.x, p.y, transform.position.z);
	}
}
