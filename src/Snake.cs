/*
 * Killable ground enemy that patrols at speed 2 by default, reversing on walls, slopes and gaps
 * with a turnTime pause between directions. Start snaps it to the ground and keeps the spawn state
 * that Reset restores. Kill spawns a destroy effect, plays the death sound and deactivates it.
 */
using UnityEngine;

public class Snake : BaseEnemy
{
	public float turnTimer = 0;
	public float enemySpeed = 2f;
	public int mDirection = 1;
	public float turnTime = .25f;
	private float mVelocity;
	public LevelCollisionData level;
	public Animator snakeAnimator;
	private Color32 destroyColor = new Color32(255, 255, 255, 255);

	// Use this for initialization
	void Start() 
	{
		mRect = new Rect(0, 0, 1, .4f);
		
		// Centred half its height above the ground: a height of 0.4 gives a lift of 0.2.
		transform.position = level.GetGroundPosition(transform.position) + new Vector3(0, mRect.height * .5f, 0);

		if (!originalPositionSet) {
			originalPositionSet = true;
			originalPosition = transform.position;
			originalDirection = mDirection;
		}
		
		mVelocity = enemySpeed * mDirection;
				
		snakeAnimator.Play("idle");
		UpdateFlip();
		mState = EnemyState.IDLE;
		
	}

	override protected void Reset() {
		transform.position = originalPosition;
		mDirection = originalDirection;
		UpdateFlip();
		mVelocity = enemySpeed * mDirection;
		mState = EnemyState.IDLE;
		snakeAnimator.Play("idle");
	}

	void Update()
	{
		if (mState == EnemyState.WALK) 
		{
			// The default speed of 2 over a 0.05 s frame moves it 0.1 units; the probe then uses
			// the new position.
			transform.localPosition += new Vector3(mVelocity, 0, 0) * DeltaTime.time;
			
			int nextX = (int)(transform.localPosition.x + mDirection * mRect.width * .5f);
			int nextY = (int)transform.localPosition.y;
			
			byte nextNode = level.GetData(nextX, nextY);
			byte feetNode = level.GetData(nextX, nextY - 1);
			
			// A non-zero tile ahead is a wall; zero ahead and zero below is a drop; a slope in
			// either tile also turns it.
			if (nextNode > 0 || (nextNode == 0 && feetNode == 0) || CollidableNode.IsSlope(nextNode) || CollidableNode.IsSlope(feetNode)) 
			{
				Turn();
			}

		} 
		else 
		{
			turnTimer += DeltaTime.time;

			if (turnTimer >= turnTime) 
			{
				// Start walking again
				snakeAnimator.Play("walk");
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
		// The turn animation plays at the old facing, because scale.x is set from the reversed
		// direction times -1.5.
		snakeAnimator.Play("turn");

		Vector3 scale = snakeAnimator.gameObject.transform.localScale;
		scale.x = mDirection * -1.5f;
		snakeAnimator.gameObject.transform.localScale = scale;
	}
	
	override public Rect GetRect() 
	{
		mRect.x = transform.position.x - mRect.width * .5f;
		mRect.y = transform.position.y - mRect.height * .5f;
		return mRect;
	}

	void UpdateFlip() 
	{
		Vector3 scale = snakeAnimator.gameObject.transform.localScale;
		scale.x = mDirection * 1.5f;
		snakeAnimator.gameObject.transform.localScale = scale;
		
	}

	public override void Kill ()
	{
		ParticleManager.Die.DestroyEffect(transform.localPosition, destroyColor);
		SoundManager.Ptr().EnemyDeathSound();
		gameObject.SetActive(false);
	}
}
