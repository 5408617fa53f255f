using UnityEngine;

/// <summary>
/// A still trigger: the player calls OnHit each frame its rect overlaps mRect (set once init).
/// </summary>
public abstract class StaticCollider : MonoBehaviour
{
	protected bool init;
	public Rect mRect;

	public abstract void OnHit(Player player);
}
