using UnityEngine;

/// <summary>
/// Level progress kept in the personal store: which levels are unlocked, their keys and star
/// ratings, and whether the full game is owned.
/// </summary>
public static class LevelManager
{
	// The regular levels, also sold one by one as PURCHASE_LEVEL1 to PURCHASE_LEVEL40.
	const int levelCount = 40;

	public static int currentLevel = 1;

	static CloudPlayerPrefs P
	{
		get { return CloudPlayerPrefs.Ptr(); }
	}

	public static bool IsLevelLocked(int level)
	{
		return P.GetInt("level_" + level + "_unlocked", 0) == 0;
	}

	public static bool IsKeyCollected(int level)
	{
		return P.GetInt("level_" + level + "_key", 0) == 1;
	}

	public static int GetLevelRating(int level)
	{
		return P.GetInt("level_" + level + "_rating", 0);
	}

	public static bool IsFullGame()
	{
		return P.GetInt("UNLOCK_ALL", 0) == 1;
	}

	public static void UnlockStartLevels()
	{
		P.SetInt("level_1_unlocked", 1);
	}

	public static void PurchaseAllLevels()
	{
		for (int i = 1; i <= levelCount; i++)
		{
			P.SetInt("level_" + i + "_unlocked", 1);
			P.SetInt("inapp_PURCHASE_LEVEL" + i, 1);
		}
	}
}
