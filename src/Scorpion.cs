/*
 * Killable patrolling ground enemy. It walks until the tile ahead is solid, a slope or over a gap,
 * then turns, waits turnTime and walks on. Reset restores its spawn position and direction, and
 * Kill plays a destroy effect and sound before deactivating it.
 */
using UnityEngine;

public class Scorpion : BaseEnemy {

	public float turnTimer = 0;
	public float enemySpeed = 1.6f;
	public int mDirection = 1;
	public float turnTime = .2f;
	private float mVelocity;
	public LevelCollisionData level;
	public Animator scorpionAnimator;
	private Color32 destroyColor = new Color32(255, 255, 255, 255);
	
	// Use this for initialization
	void Start () {

		mRect = new Rect(0, 0, 1, .4f);

		// Sits 0.95 of its 0.4 height, which is 0.38, above the ground position returned by the
		// level.
		transform.position = level.GetGroundPosition(transform.position) + new Vector3(0, mRect.height * .95f, 0);

		if (!originalPositionSet) {
			originalPositionSet = true;
			originalPosition = transform.position;
			originalDirection = mDirection;
		}
		
		mVelocity = enemySpeed * mDirection;
		
		scorpionAnimator.Play("idle");
		UpdateFlip();
		mState = EnemyState.IDLE;
	}

	override protected void Reset() {
		transform.position = originalPosition;
		mDirection = originalDirection;
		UpdateFlip();
		mVelocity = enemySpeed * mDirection;
		mState = EnemyState.IDLE;
		scorpionAnimator.Play("idle");
	}

	void Update() {
		if (mState == EnemyState.WALK) {
			transform.localPosition += new Vector3(mVelocity, 0, 0) * DeltaTime.time;
			
			// Probes the column at the front edge and the tile below it: x 2.7 facing left with
			// width 1 gives (int)2.2 = 2.
			int nextX = (int)(transform.localPosition.x + mDirection * mRect.width * .5f);
			int nextY = (int)transform.localPosition.y;
			
			byte nextNode = level.GetData(nextX, nextY);
			byte feetNode = level.GetData(nextX, nextY - 1);
			
			if (nextNode > 0 || (nextNode == 0 && feetNode == 0) || CollidableNode.IsSlope(nextNode) || CollidableNode.IsSlope(feetNode)) {
				Turn();
			}

		} else {
			// Both TURN and the initial IDLE wait here, so it pauses for turnTime, 0.2 s by
			// default, after spawning and after each turn.
			turnTimer += DeltaTime.time;

			if (turnTimer >= turnTime) {
				// Start walking again
				scorpionAnimator.Play("walk");
				mState = EnemyState.WALK;
				turnTimer = 0;
				UpdateFlip();
			}
		}

		GetRect();
	}

	private void Turn() {
		turnTimer = 0;
		mDirection *= -1;
		mVelocity = enemySpeed * mDirection;
		mState = EnemyState.TURN;
		UpdateFlip();
		scorpionAnimator.Play("turn");
		
		Vector3 scale = scorpionAnimator.gameObject.transform.localScale;
		// The turn animation faces the old direction: after a turn to -1, scale.x is 1.5, and
		// UpdateFlip sets -1.5 once walking resumes.
		scale.x = mDirection * -1.5f;
		scorpionAnimator.gameObject.transform.localScale = scale;
	}
	
	override public Rect GetRect() {
		mRect.x = transform.position.x - mRect.width * .5f;
		// Keeps the rect centred on the current position; Update refreshes it every frame.
		mRect.y = transform.position.y - mRect.height * .5f;
		return mRect;
	}

	void UpdateFlip() {
		Vector3 scale = scorpionAnimator.gameObject.transform.localScale;
		scale.x = mDirection * 1.5f;
		scorpionAnimator.gameObject.transform.localScale = scale;
		
	}

	#region implementation of interface BaseEnemy
	public override void Kill ()
	{
		ParticleManager.Die.DestroyEffect(transform.localPosition, destroyColor);
		SoundManager.Ptr().EnemyDeathSound();
		gameObject.SetActive(false);
	}
	#endregion
}
