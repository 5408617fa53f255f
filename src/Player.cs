using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The runner. Its position is its feet: while running it moves along x (turning at walls), falls and
/// lands on the level's ground, jumps on a tap (twice with DOUBLEJUMP), picks up Collectables, hits
/// StaticColliders and lets the Level check enemies and hazards. Dying costs a life and resets the enemies.
/// </summary>
public class Player : MonoBehaviour
{
	public static Player shared;

	public float speed = 4f;
	public float gravity = -30f;
	public float jumpSpeed = 11f;
	public float bounceSpeed = 8f;
	public int maxLives = 3;
	public int lives;

	private int mDirection = 1;
	private Vector3 mVelocity;
	private bool mRunning;
	private bool mGrounded;
	private int mJumps;
	private Vector3 startPosition;
	private Rect mRect = new Rect(0, 0, .6f, .9f);
	private List<PowerupType> powerups = new List<PowerupType>();

	// The sprites of the power-ups, by PowerupType.
	private static readonly string[] powerupSprites = { "starPowupIcon", "doublejump", "xray" };

	void Awake()
	{
		shared = this;
		ResetLives();
	}

	void Start()
	{
		startPosition = transform.position;
	}

	void Update()
	{
		if (!mRunning) return;

		Level level = Level.Ptr;
		Vector3 p = transform.position;

		if (level.GetData((int)(p.x + mDirection * mRect.width * .5f), (int)(p.y + .5f)) > 0)
		{
			mDirection = -mDirection;
		}
		p.x += mDirection * speed * DeltaTime.time;

		if (Input.GetMouseButtonDown(0) && (mGrounded || (mJumps < 2 && powerups.Contains(PowerupType.DOUBLEJUMP))))
		{
			mJumps++;
			mVelocity.y = jumpSpeed;
		}

		mVelocity.y += gravity * DeltaTime.time;
		p.y += mVelocity.y * DeltaTime.time;
		mGrounded = mVelocity.y < 0 && level.GetData((int)p.x, (int)p.y) > 0;
		if (mGrounded)
		{
			p = level.GetGroundPosition(p);
			mVelocity.y = 0;
			mJumps = 0;
		}
		transform.position = p;

		if (p.y < 0)
		{
			Die(true);
			return;
		}

		Rect r = GetRect();
		foreach (StaticCollider c in level.GetComponentsInChildren<StaticCollider>())
		{
			if (r.Overlaps(c.mRect)) c.OnHit(this);
		}
		foreach (Collectable c in level.GetComponentsInChildren<Collectable>())
		{
			if (!c.mCollected && r.Overlaps(c.GetRect())) c.Collect(transform);
		}

		// Only a fall that has not landed this frame stomps.
		level.CheckEnemies(mVelocity.y < 0);
		if (mRunning && level.CheckHazards(transform.position)) Die(false);
	}

	public void StartRun()
	{
		mRunning = lives > 0;
	}

	public int GetDirection()
	{
		return mDirection;
	}

	public Rect GetRect()
	{
		mRect.x = transform.position.x - mRect.width * .5f;
		mRect.y = transform.position.y;
		return mRect;
	}

	public void AutoJump()
	{
		mVelocity.y = bounceSpeed;
	}

	public void ResetLives()
	{
		lives = maxLives;
	}

	public void ActivatePowerup(PowerupType type)
	{
		if (!powerups.Contains(type)) powerups.Add(type);
		HUDManager.shared.ActivatePowerupIndicator(type);
	}

	/// <summary>
	/// Each power-up drops away from the player as a PowerupRemove object.
	/// </summary>
	public void RemovePowerups()
	{
		foreach (PowerupType type in powerups)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/PowerupRemove"), transform.position + new Vector3(0, 1f, -1f), Quaternion.identity);
			go.GetComponent<tk2dSprite>().SetSprite(powerupSprites[(int)type]);
			go.GetComponent<PowerupRemove>().AddForce(new Vector3(-mDirection * Random.Range(2f, 4f), Random.Range(6f, 9f), 0));
			HUDManager.shared.ActivatePowerupIndicator(type, false);
		}
		powerups.Clear();
	}

	/// <summary>
	/// Invincibility saves the player unless forced (a fall out of the level). Otherwise a life is lost,
	/// the player goes back to its start (and stops when no life is left) and every enemy is reset.
	/// </summary>
	public void Die(bool force)
	{
		if (!force && powerups.Contains(PowerupType.INVINCIBILITY)) return;

		lives--;
		transform.position = startPosition;
		mVelocity = Vector3.zero;
		mDirection = 1;
		StartRun();

		Level level = Level.Ptr;
		foreach (BaseEnemy e in level.GetComponentsInChildren<BaseEnemy>(true))
		{
			e.gameObject.SetActive(true);
			e.gameObject.SendMessage("Reset");
		}
		// Level.Start fills its enemy list again.
		level.gameObject.SendMessage("Start");
	}
}
