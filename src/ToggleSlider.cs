using UnityEngine;

/// <summary>
/// An on/off switch in the menus; active is its state.
/// </summary>
public class ToggleSlider : MonoBehaviour
{
	public bool active;
}
