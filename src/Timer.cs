/// <summary>
/// Counts down a fixed time; Update is true once it has run out, then it starts again.
/// </summary>
public class Timer
{
	float mTime;
	float mElapsed = 0;

	public Timer(float seconds)
	{
		mTime = seconds;
	}

	public bool Update(float dt)
	{
		mElapsed += dt;
		if (mElapsed < mTime)
		{
			return false;
		}
		mElapsed = 0;
		return true;
	}
}
