/*
 * Opens a fixed Facebook page through Unity's Application.OpenURL.
 */
using UnityEngine;

public class FacebookOpener {
	public static void OpenFacebook() {
		string url = "https://www.facebook.com/vallanex";
		Application.OpenURL(url);
	}
}
