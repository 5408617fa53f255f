/*
 * Patrolling ground enemy that cannot be killed. Start snaps it onto the ground and saves its
 * spawn position and direction for Reset. Update walks it until the tile ahead is solid, a slope
 * or over a gap; Turn then reverses it, and a pause of turnTime passes before it walks again.
 */
using UnityEngine;

public class Moloch : BaseEnemy {

	public float turnTimer = 0;
	public float enemySpeed = 1.4f;
	public int mDirection = 1;
	public float turnTime = .4f;
	private float mVelocity;
	public LevelCollisionData level;
	public Animator molochAnimator;
	
	// Use this for initialization
	void Start () {

		mRect = new Rect(0, 0, 1, .4f);

		transform.position = level.GetGroundPosition(transform.position) + new Vector3(0, mRect.height * 1);

		if (!originalPositionSet) {
			originalPositionSet = true;
			originalPosition = transform.position;
			originalDirection = mDirection;
		}
		
		mVelocity = enemySpeed * mDirection;

		molochAnimator.Play("idle");
		UpdateFlip();
		mState = EnemyState.IDLE;

	}

	override protected void Reset() {
		transform.position = originalPosition;
		mDirection = originalDirection;
		UpdateFlip();
		mVelocity = enemySpeed * mDirection;
		mState = EnemyState.IDLE;
		molochAnimator.Play("idle");
	}

	void Update() {
		if (mState == EnemyState.WALK) {
			transform.localPosition += new Vector3(mVelocity, 0, 0) * DeltaTime.time;
			
			// Probe column at the front edge: x 5.3 facing right with width 1 gives (int)5.8 = 5,
			// and facing left gives (int)4.8 = 4.
			int nextX = (int)(transform.localPosition.x + mDirection * mRect.width * .5f);
			int nextY = (int)transform.localPosition.y;
			
			byte nextNode = level.GetData(nextX, nextY);
			byte feetNode = level.GetData(nextX, nextY - 1);
			
			if (nextNode > 0 || (nextNode == 0 && feetNode == 0) || CollidableNode.IsSlope(nextNode) || CollidableNode.IsSlope(feetNode)) {
				Turn();
			}

		} else {
			// IDLE and TURN share this wait, so the enemy also pauses for turnTime after spawning
			// or Reset.
			turnTimer += DeltaTime.time;
			if (turnTimer >= turnTime) {

				// Start walking again
				molochAnimator.Play("walk");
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
		molochAnimator.Play("turn");

		Vector3 scale = molochAnimator.gameObject.transform.localScale;
		// Overrides UpdateFlip so the turn animation keeps the old facing: direction 1 turning to
		// -1 leaves scale.x at 1.5 until walking resumes.
		scale.x = mDirection * -1.5f;
		molochAnimator.gameObject.transform.localScale = scale;
	}
	
	override public Rect GetRect() {
		mRect.x = transform.position.x - mRect.width * .5f;
		mRect.y = transform.position.y - mRect.height * .5f;
		return mRect;
	}

	void UpdateFlip() {
		Vector3 scale = molochAnimator.gameObject.transform.localScale;
		scale.x = mDirection * 1.5f;
		molochAnimator.gameObject.transform.localScale = scale;
		
	}

	public override void Kill ()
	{
		return; // you cannot kill a moloch
	}
}
