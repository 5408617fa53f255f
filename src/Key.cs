/*
 * A collectible key that bobs and spins with a pulsing glow until collected. After collection it
 * rises, spins faster and shrinks over 1.2 seconds, then deactivates. Collect marks the static
 * SessionCollected flag, plays the effects and completes key achievements.
 */
using TMPro;
using UnityEngine;

public class Key : Collectable {

	public static bool Secured = false;
	public static bool SessionCollected = false;
	
	public Transform glow;
	public Transform key;
	
	BaseAction action;

	float yRotation = 0;

	void Start()
	{		
		// The inherited init flag makes the setup run only once.
		if(!init)
		{
			init = true;
			mLife = 1.2f;
			originalPosition = transform.localPosition;
			collectTo = originalPosition + new Vector3(0,2.5f,0);
			ActionMoveTo moveUp = new ActionMoveTo( this.gameObject, collectTo, 1.2f );
			action = new EaseSineOutAction( moveUp );
			
			if( LevelManager.IsKeyCollected(LevelManager.currentLevel) )
			{
				// A key already collected in this level is drawn half transparent.
				key.GetComponent<tk2dSprite>().color = new Color(1,1,1,0.5f);
			}
		}
	}
	
	void Update () 
	{
		mEffect += DeltaTime.time;
		
		glow.localRotation = UnityEngine.Quaternion.Euler( new Vector3( 0, 0, mEffect * 90 ));
		// The glow scale swings between 0.75 and 1.25, with one full cycle every 2 units of
		// mEffect.
		float s = 1 + Mathf.Sin( mEffect * Mathf.PI ) * 0.25f;
		glow.localScale = new Vector3(s,s,s);
		key.localRotation = UnityEngine.Quaternion.Euler( new Vector3( 0, yRotation, Mathf.Sin( mEffect * 2 ) * 20 ));
		
		if( mCollected )
		{
			mLife -= DeltaTime.time;
			yRotation += DeltaTime.time*600;
			
			// The rise is driven by both the eased move action and the lerp below toward
			// collectTo.
			action.Tick( DeltaTime.time );
			if( mLife < 0 )
			{
				transform.parent = null;
				this.gameObject.SetActive( false );
			}
			transform.localPosition = Vector3.Lerp( transform.localPosition, collectTo, DeltaTime.time*5 );

			// The scale follows mLife from 1.2 down to 0; for example, mLife 0.6 gives sin(π/4),
			// about 0.71.
			float collectScale = Mathf.Sin( (mLife/1.2f) * Mathf.PI*0.5f );
			transform.localScale = new Vector3(collectScale,collectScale,collectScale);
		}
		else
		{
			// Before collection the key bobs 0.133 units around its original position.
			transform.localPosition = new Vector3(originalPosition.x, originalPosition.y+Mathf.Sin(mEffect * 3f) * 0.133f, originalPosition.z);
		}
	}

	public override void Collect(Transform playerTransform)
	{
        mCollected = true;
		ParticleManager.Sparkle.KeyEffect( transform.position );
		SoundManager.Ptr().KeySound();
		SessionCollected = true;

		AchievementManager.Ptr().GetAchievement("FIRST_KEY").Complete(true);
		// Levels numbered above 700 also count toward the special-key achievement.
		if( LevelManager.currentLevel > 700 )
		{
			AchievementManager.Ptr().GetAchievement("FIRST_KEY_SPECIAL").Complete(true);
		}
	}
}
