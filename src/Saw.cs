/*
 * Unkillable saw that runs back and forth along a surface on one of four sides. Start rotates it
 * to match the chosen axis, places it with the level's ground-position lookups and saves the spawn
 * state for Reset. Update moves it horizontally on TOP and BOTTOM and vertically on LEFT and
 * RIGHT, reversing at the end of the surface. It starts in WALK, with no turn pause.
 */
using UnityEngine;

public class Saw : BaseEnemy
{
	public float enemySpeed = 1.1f;
	public int mDirection = 1;
	private float mVelocity;
	public LevelCollisionData level;
	public tk2dSprite sprite;
	public MySpriteAnimation animator;
	public SawAxis axis = SawAxis.TOP;

	// Use this for initialization
    void Start() 
	{
		mRect = new Rect(0, 0, 1f, 0.8f);

		if (axis == SawAxis.TOP)
		{
			transform.position = level.GetGroundPosition(transform.position) + new Vector3(0, -0.2f, 0);
			transform.localRotation = Quaternion.Euler(0f, 0f, 0f);     // identity
		}
		else if (axis == SawAxis.BOTTOM)
		{
			transform.position = level.GetGroundPositionWithDirection(transform.position, new Vector3(0f, 1f, 0f));
			transform.position += new Vector3(0, 0.05f, 0);
			transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
		}
		else if (axis == SawAxis.RIGHT)
		{
			// Side axes swap the rect to 0.8 wide and 1 tall to match the quarter-turn rotation.
			float widthTmp = mRect.height;
			mRect.height = mRect.width;
			mRect.width = widthTmp;			
			transform.position = level.GetGroundPositionWithDirection(transform.position, new Vector3(-1f, 0f, 0f));
			transform.position += new Vector3(0.7f, 0f, 0);
			transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
		}
		else if (axis == SawAxis.LEFT)
		{
            float widthTmp = mRect.height;
			mRect.height = mRect.width;
			mRect.width = widthTmp;			
			transform.position = level.GetGroundPositionWithDirection(transform.position, new Vector3(1f, 0f, 0f));
			transform.position += new Vector3(0.3f, 0f, 0);
			transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
		}
		
		if(!originalPositionSet)
		{
			originalPositionSet = true;
			originalPosition = transform.position;
			originalDirection = mDirection;
		}
		
		mVelocity = enemySpeed * mDirection;

		animator.AddAnimationClip("walk", "saw", 3, 0.1f, true);
		animator.PlayAnimation("walk", false);
		mState = EnemyState.WALK;
	}

	override protected void Reset()
	{
		mState = EnemyState.WALK;
		transform.position = originalPosition;
		
		mDirection = originalDirection;
		mVelocity = enemySpeed * mDirection;
	}

	void Update()
	{
		if (mState == EnemyState.WALK) 
		{
			if (axis == SawAxis.TOP || axis == SawAxis.BOTTOM)
			{
				transform.localPosition += new Vector3(mVelocity, 0, 0) * DeltaTime.time;
				
				// Probes a quarter tile past the front edge: x 5.3 facing right gives 5.3 + 0.5 +
				// 0.25 = 6.05, which is column 6.
				int nextX = (int)(transform.localPosition.x + mDirection * mRect.width * .5f + 0.25f * mDirection);
				int nextY = (int)(transform.localPosition.y + (axis == SawAxis.BOTTOM ? -0.25f : 0.5f));
				
				// The supporting row is below the probe for TOP and above it for BOTTOM.
				int yDistance = -1; 
				if (axis == SawAxis.BOTTOM) yDistance = 1;
				
				byte nextNode = level.GetData(nextX, nextY);
				byte feetNode = level.GetData(nextX, nextY + yDistance);
				
				if (nextNode > 0 || (nextNode == 0 && feetNode == 0) || CollidableNode.IsSlope(nextNode) || CollidableNode.IsSlope(feetNode)) 
				{
					Turn();
				}
			}
			else if (axis == SawAxis.LEFT || axis == SawAxis.RIGHT)
			{
				transform.localPosition += new Vector3(0, mVelocity, 0) * DeltaTime.time;
				
				int nextX = (int)(transform.localPosition.x);
				// Same probe on y, using the swapped height of 1: y 3.2 moving down gives 3.2 -
				// 0.5 - 0.25 = 2.45, which is row 2.
				int nextY = (int)(transform.localPosition.y + mDirection * mRect.height * .5f + 0.25f * mDirection);
				
				int yDistance = -1; 
				if (axis == SawAxis.RIGHT) yDistance = 1;
				
				byte nextNode = level.GetData(nextX, nextY);
				byte feetNode = level.GetData(nextX + yDistance, nextY);
				
				// Turns when the probed tile is empty or a slope, or when the tile beside it is
				// not empty; that tile is to the left for LEFT and to the right for RIGHT.
				if (nextNode == 0 || CollidableNode.IsSlope(nextNode) || feetNode > 0) 
				{
					Turn();
				}
			}
		}

		GetRect();
	}

	private void Turn()
	{
		mDirection *= -1;
		// Turning only reverses direction and speed; there is no pause and no sprite change.
		mVelocity = enemySpeed * mDirection;
	}
	
	override public Rect GetRect() 
	{
		mRect.x = transform.position.x - mRect.width * .5f;
		mRect.y = transform.position.y - mRect.height * .5f;
		return mRect;
	}

	void UpdateFlip() 
	{
		// flip the enemy in the direction it's travelling
		if (mDirection > 0) 
			sprite.FlipX = false;
		else if (mDirection < 0) 
			sprite.FlipX = true;
	}

	#region implementation of interface BaseEnemy
	public override void Kill ()
	{
		return; // you cannot kill a saw
	}
	#endregion
}
