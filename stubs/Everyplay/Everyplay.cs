// Stand-in for the Everyplay video-recording plug-in. No recorder on this machine; test switch: Everyplay.TestSupported.
public static class Everyplay
{
	public static bool TestSupported;

	public static bool IsSupported()
	{
		return TestSupported;
	}

	public static bool IsRecordingSupported()
	{
		return TestSupported;
	}

	public static void StartRecording()
	{
	}
}
