using System.Collections.Generic;

/// <summary>
/// A timed change of an object. Tick advances it; Step(t) shows it at progress t (0..1), so
/// wrappers (eases, delays, sequences) can drive an inner action.
/// </summary>
public abstract class BaseAction
{
	public float duration;
	public bool finished = false;
	float mElapsed = 0;

	protected BaseAction(float duration)
	{
		this.duration = duration;
	}

	public abstract void Step(float t);

	public void Tick(float dt)
	{
		if (finished)
		{
			return;
		}
		mElapsed += dt;
		finished = mElapsed >= duration;
		Step(finished ? 1 : mElapsed / duration);
	}

	public static void UpdateActions(List<BaseAction> actions)
	{
		Update(actions, DeltaTime.time);
	}

	public static void UpdateActionsPaused(List<BaseAction> actions)
	{
		Update(actions, DeltaTime.GetPausedTime());
	}

	static void Update(List<BaseAction> actions, float dt)
	{
		for (int i = 0; i < actions.Count; i++)
		{
			actions[i].Tick(dt);
		}
		actions.RemoveAll(a => a.finished);
	}
}
