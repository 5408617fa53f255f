using TMPro;
using UnityEngine;

/// <summary>
/// The world map's HUD. After the full game was unlocked it tells the player so, once, when the
/// map starts.
/// </summary>
public class WorldMapHUDManager : MonoBehaviour
{
	public static WorldMapHUDManager shared;
	public static bool GameWasUnlocked = false;

	public GameObject buttonBase;
	public GameObject icecreamBase;
	public GameObject starBase;

	void Awake()
	{
		shared = this;
	}

	void Start()
	{
		if (GameWasUnlocked)
		{
			GameWasUnlocked = false;
			GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popups/MessagePopup"));
			popup.GetComponentInChildren<TextMeshPro>().text = Localization.GetLocalizedString("GAME_UNLOCKED");
		}
	}
}
