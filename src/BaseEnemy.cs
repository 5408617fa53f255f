using UnityEngine;

/// <summary>
/// An enemy the level checks the player against. Reset puts it back in its spawn pose after the player
/// dies; canKill says whether a stomp kills it.
/// </summary>
public abstract class BaseEnemy : MonoBehaviour
{
	public Rect mRect;
	public EnemyState mState = EnemyState.IDLE;
	public Vector3 originalPosition;
	public bool originalPositionSet;
	public int originalDirection;
	public bool canKill = true;

	protected abstract void Reset();

	public abstract Rect GetRect();

	public abstract void Kill();
}
