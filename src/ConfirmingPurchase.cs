using UnityEngine;

/// <summary>
/// Sits on the payment choice popup: active while one is open, so the menu behind it stays still.
/// </summary>
public class ConfirmingPurchase : MonoBehaviour
{
	public static bool active = false;

	void Awake()
	{
		active = true;
	}

	void OnDestroy()
	{
		active = false;
	}
}
