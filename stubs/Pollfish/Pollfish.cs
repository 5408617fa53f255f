// Stand-in for the Pollfish survey plug-in: init finds a survey that is received, opened, completed and
// closed. Test switch: Pollfish.TestSurvey (Completed default; Closed: closed unfinished; Open: stays open
// until HidePollfish; NotAvailable; NotEligible).
using System;

public static class Pollfish
{
	public enum Survey { Completed, Closed, Open, NotAvailable, NotEligible }

	public static Survey TestSurvey;

	public static event Action<string> surveyCompletedEvent;
	public static event Action surveyOpenedEvent;
	public static event Action surveyClosedEvent;
	public static event Action<string> surveyReceivedEvent;
	public static event Action surveyNotAvailableEvent;
	public static event Action userNotEligibleEvent;
	public static event Action shouldQuitEvent;
	public static event Action shouldNotQuitEvent;

	static string mEventObject;
	static bool mOpen;

	public static void SetEventObjectPollfish(string name)
	{
		mEventObject = name;
	}

	/// <summary>
	/// Every event is raised synchronously inside this call, whereas the real plugin reports them
	/// later from its native side. The layout, key and mode arguments are ignored.
	/// </summary>
	public static void PollfishInitFunction(int position, int padding, string apiKey, bool debugMode, bool customMode)
	{
		if (mEventObject == null)
			return;
		if (TestSurvey == Survey.NotAvailable)
		{
			surveyNotAvailableEvent?.Invoke();
			return;
		}
		if (TestSurvey == Survey.NotEligible)
		{
			userNotEligibleEvent?.Invoke();
			return;
		}
		const string survey = "playful,price";
		surveyReceivedEvent?.Invoke(survey);
		mOpen = true;
		surveyOpenedEvent?.Invoke();
		if (TestSurvey == Survey.Completed)
			surveyCompletedEvent?.Invoke(survey);
		if (TestSurvey != Survey.Open)
			HidePollfish();
	}

	public static void ShouldQuit()
	{
		if (mOpen)
			shouldQuitEvent?.Invoke();
		else
			shouldNotQuitEvent?.Invoke();
	}

	public static void HidePollfish()
	{
		if (!mOpen)
			return;
		mOpen = false;
		surveyClosedEvent?.Invoke();
	}
}
