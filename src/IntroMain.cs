/*
 * Draws an immediate-mode button menu; four of its buttons each load a named scene.
 */
using UnityEngine;

public class IntroMain : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

	/// <summary>
	/// OnGUI can run several times per frame, but GUILayout.Button returns true only on the click
	/// event, so each click loads a scene once.
	/// </summary>
	public void OnGUI(){
		if (GUILayout.Button ("Logo sequense")) {
			Application.LoadLevel ("trailer_logo");
		}

		if (GUILayout.Button ("Trailer intro 1")) {
			Application.LoadLevel ("trailer_intro1");
		}

		if (GUILayout.Button ("Trailer intro 2")) {
			Application.LoadLevel ("trailer_intro2");
		}

		if (GUILayout.Button ("World map sequense")) {
			Application.LoadLevel ("worldmaptest");
		}

		if (GUILayout.Button ("End sequense")) {
            
		}
	}
}
