using UnityEngine;

/// <summary>
/// One achievement, kept in the player's store as ACHIEVEMENT_<id> = 1.
/// </summary>
public class MyAchievement
{
	public string id;

	public MyAchievement(string id)
	{
		this.id = id;
	}

	public bool IsCompleted()
	{
		return CloudPlayerPrefs.Ptr().GetInt("ACHIEVEMENT_" + id, 0) == 1;
	}

	/// <summary>
	/// Marks it done once; notify reports it in the log.
	/// </summary>
	public void Complete(bool notify)
	{
		if (IsCompleted()) return;
		CloudPlayerPrefs.Ptr().SetInt("ACHIEVEMENT_" + id, 1);
		if (notify) Debug.Log("Achievement completed: " + id);
	}
}
