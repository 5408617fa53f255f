// Stand-in for the GameAnalytics plug-in: GA.API business and design events, kept in GA.Events (tests read it).
using System.Collections.Generic;

public static class GA
{
	public static readonly List<string> Events = new List<string>();

	public static class API
	{
		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount)
			{
				Events.Add("Business:" + eventName + ":" + currency + ":" + amount);
			}
		}

		public static class Design
		{
			public static void NewEvent(string eventName, float value)
			{
				Events.Add("Design:" + eventName + ":" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}
}
