using UnityEngine;

public class SouvenierMenuItemHandler : MonoBehaviour 
{
	/// <summary>
	/// Looked up as an achievement name when the object starts.
	/// </summary>
	public string souvenierName = string.Empty;

	private void Start()
	{		
		MyAchievement achievement = AchievementManager.Ptr().GetAchievement(souvenierName);
		// A missing or uncompleted achievement hides this item.
		if(achievement == null || !achievement.IsCompleted())
			Hide();           	
    }

	private void Hide()
	{
		this.gameObject.SetActive(false);
	}
}
