using UnityEngine;

/// <summary>
/// Frame deltas for game objects, and a per-frame budget for optional sprite updates.
/// </summary>
public static class DeltaTime
{
	public const int maxParticleUpdateCount = 20;

	static int mSpriteUpdateCount = 0;
	static int mFrame = -1;

	public static float time
	{
		get { return Time.deltaTime; }
	}

	/// <summary>
	/// Runs while the game is paused (time scale 0), for popups and menus.
	/// </summary>
	public static float GetPausedTime()
	{
		return Time.unscaledDeltaTime;
	}

	/// <summary>
	/// Back to 0 on the first use in each new frame.
	/// </summary>
	public static int spriteUpdateCount
	{
		get
		{
			if (mFrame != Time.frameCount)
			{
				mFrame = Time.frameCount;
				mSpriteUpdateCount = 0;
			}
			return mSpriteUpdateCount;
		}
		set
		{
			mFrame = Time.frameCount;
			mSpriteUpdateCount = value;
		}
	}
}
