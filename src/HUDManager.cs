using UnityEngine;

/// <summary>
/// The level's HUD: one indicator object per PowerupType, shown while the player holds that power-up.
/// </summary>
public class HUDManager : MonoBehaviour
{
	public static HUDManager shared;

	public GameObject[] powerupIndicators;

	void Awake()
	{
		shared = this;
	}

	public void ActivatePowerupIndicator(PowerupType type, bool active = true)
	{
		powerupIndicators[(int)type].SetActive(active);
	}
}
