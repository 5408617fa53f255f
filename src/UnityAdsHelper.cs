using System;
using UnityEngine.Advertisements;

/// <summary>
/// Shows a Unity Ads video when one is ready; otherwise answers Failed at once.
/// </summary>
public static class UnityAdsHelper
{
	public static void TryShowAd(Action<ShowResult> callback)
	{
		if (Advertisement.isInitialized && Advertisement.IsReady())
		{
			ShowOptions options = new ShowOptions();
			options.resultCallback = callback;
			Advertisement.Show(null, options);
		}
		else
		{
			callback(ShowResult.Failed);
		}
	}
}
