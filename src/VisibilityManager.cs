using UnityEngine;

/// <summary>
/// The level scene's manager; it tells level parts which Level they are in.
/// </summary>
public class VisibilityManager : MonoBehaviour
{
	public Level level;

	void Awake()
	{
		Ptr = this;
	}

	public static VisibilityManager Ptr
	{
		get;
		private set;
	}
}
