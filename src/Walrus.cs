using UnityEngine;

/// <summary>
/// Wide killable ground enemy that patrols like the other walkers, reversing on walls, slopes and
/// gaps with a turnTime pause between directions. Its rect is 1.41 by 0.5 and its sprite scale is
/// 1.6. Update also has a DIE branch that waits on deathTimer before deactivating. Kill sets DIE,
/// plays an effect and a sound, and deactivates the object.
/// </summary>
public class Walrus : BaseEnemy {

	public float turnTimer = 0;
	public float enemySpeed = 1.1f;
	public int mDirection = 1;
	public float turnTime = .4f;
	private float mVelocity;
	public LevelCollisionData level;
	public Animator walrusAnimator;
	
	private float scaleX = 1f;
	private float scaleY = 1f;
	
	private Color32 destroyColor = new Color32(255, 255, 255, 255);
	private Color32 dieColor = new Color32(255, 255, 255, 255);
	
	private Timer deathTimer = new Timer(.3f);
	
	private bool showExplosion = true;

	// Use this for initialization
	void Start () {

		mRect = new Rect(0, 0, 1.41f, .4f + .1f);
		
		// Lifted 0.6 of its 0.5 height, which is 0.3, and pushed 1 unit along z.
		transform.position = level.GetGroundPosition(transform.position) + new Vector3(0, mRect.height * .6f, 1);

		if (!originalPositionSet) {
			originalPositionSet = true;
			originalPosition = transform.position;
			originalDirection = mDirection;
		}
		
		mVelocity = enemySpeed * mDirection;

		walrusAnimator.Play("idle");
		UpdateFlip();
	}
    
	override protected void Reset() {
		transform.position = originalPosition;
		mState = EnemyState.IDLE;
		mDirection = originalDirection;
		UpdateFlip();
		mVelocity = enemySpeed * mDirection;
		walrusAnimator.Play("idle");
	}

	void Update() {
		if (mState == EnemyState.WALK) {
			transform.localPosition += new Vector3(mVelocity, 0, 0) * DeltaTime.time;
			
			// Front-edge probe with the wider rect: x 4.0 facing right gives (int)4.705 = 4.
			int nextX = (int)(transform.localPosition.x + mDirection * mRect.width * .5f);
			int nextY = (int)transform.localPosition.y;
			
			byte nextNode = level.GetData(nextX, nextY);
			byte feetNode = level.GetData(nextX, nextY - 1);
			
			if (nextNode > 0 || (nextNode == 0 && feetNode == 0) || CollidableNode.IsSlope(nextNode) || CollidableNode.IsSlope(feetNode)) {
				Turn();
			}

		} 
		else if (mState == EnemyState.TURN || mState == EnemyState.IDLE) {
			turnTimer += DeltaTime.time;
			if (turnTimer >= turnTime) {

				// Start walking again
				walrusAnimator.Play("walk");
				mState = EnemyState.WALK;
				turnTimer = 0;
				UpdateFlip();
			}
		}
		else if(mState == EnemyState.DIE)
		{
		  	// Once deathTimer.Update reports true, the state returns to IDLE and the object is
		  	// deactivated.
		  	if(deathTimer.Update(DeltaTime.time))
				{
					mState = EnemyState.IDLE;
					gameObject.SetActive(false);
				}
		}
	}

	private void Turn() {
		turnTimer = 0;
		mDirection *= -1;
		mVelocity = enemySpeed * mDirection;
		mState = EnemyState.TURN;
		UpdateFlip();
		walrusAnimator.Play("turn");

		Vector3 scale = walrusAnimator.gameObject.transform.localScale;
		// The turn animation keeps the old facing: a turn to -1 sets scale.x to 1.6 until
		// UpdateFlip runs after the pause.
		scale.x = mDirection * -1.6f;
		walrusAnimator.gameObject.transform.localScale = scale;
	}
	
	override public Rect GetRect() {
		// Update does not call GetRect here, so mRect is refreshed only when another caller asks
		// for it.
		mRect.x = transform.position.x - mRect.width * .5f;
		mRect.y = transform.position.y - mRect.height * .5f;
		return mRect;
	}

	void UpdateFlip() {
		
		Vector3 scale = walrusAnimator.gameObject.transform.localScale;
		scale.x = mDirection * 1.6f;
		walrusAnimator.gameObject.transform.localScale = scale;
		
	}

#region implementation of interface BaseEnemy
	public override void Kill ()
	{
		ParticleManager.Die.DestroyEffect(transform.localPosition, destroyColor);
		SoundManager.Ptr().EnemyDeathSound();
		mState = EnemyState.DIE;
		gameObject.SetActive(false);
	}
#endregion
}
