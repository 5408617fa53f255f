// Stand-in for the Unity Ads plug-in: no ad network here, so unsupported, not initialised, and Show reports
// Failed. Test switches: Advertisement.TestSupported, Advertisement.TestInitialized (with TestSupported: an
// ad is ready), Advertisement.TestResult (how a shown ad ends, default Finished).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool TestSupported;
		public static bool TestInitialized;
		public static ShowResult TestResult = ShowResult.Finished;

		public static bool isSupported => TestSupported;
		public static bool isInitialized => TestSupported && TestInitialized;

		public static bool IsReady()
		{
			return isInitialized;
		}

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			ShowResult result = IsReady() ? TestResult : ShowResult.Failed;
			options?.resultCallback?.Invoke(result);
		}
	}
}
