using UnityEngine;

/// <summary>
/// Bridge to the native store pages.
/// </summary>
public static class XAMLCommunicator
{
	public static void OpenReviewMenu()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
	}
}
