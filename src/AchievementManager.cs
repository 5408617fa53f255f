using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The achievements listed in Resources/achievements.txt, one id a line. cam is the camera a completed
/// level shows its achievements in.
/// </summary>
public class AchievementManager
{
	static AchievementManager instance;

	public Camera cam;
	private Dictionary<string, MyAchievement> achievements = new Dictionary<string, MyAchievement>();

	public static AchievementManager Ptr()
	{
		if (instance == null)
		{
			instance = new AchievementManager();
			foreach (string line in Resources.Load<TextAsset>("achievements").text.Split('\n'))
			{
				string id = line.Trim();
				if (id.Length > 0) instance.achievements[id] = new MyAchievement(id);
			}
		}
		return instance;
	}

	public MyAchievement GetAchievement(string id)
	{
		MyAchievement achievement;
		achievements.TryGetValue(id, out achievement);
		return achievement;
	}
}
