/*
 * Opens a fixed web page in the system browser when OpenURL is called, such as from a UI event.
 */
using UnityEngine;
using TMPro;

public class OpenFacebookPage : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	    
	}

	public void OpenURL(){
		string url = "https://www.facebook.com/examplestudio";
		Application.OpenURL(url);
	}
		

}
