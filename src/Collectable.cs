using UnityEngine;

/// <summary>
/// A pick-up: the player calls Collect once when its rect meets GetRect (one unit around the object).
/// After that the subclass animates it to collectTo over mLife seconds.
/// </summary>
public class Collectable : MonoBehaviour
{
	protected bool init;
	protected float mLife = 0.35f;
	protected float originalLife = 0.35f;
	protected Vector3 originalPosition;
	protected Vector3 collectTo;
	protected float mEffect;
	public bool mCollected;
	protected bool mShowParticles = true;

	public Rect GetRect()
	{
		return new Rect(transform.position.x - .5f, transform.position.y - .5f, 1f, 1f);
	}

	public virtual void Collect(Transform playerTransform)
	{
		mCollected = true;
	}
}
