/*
 * Reloads the introMain scene whenever Escape is pressed, checked once per frame.
 */
using UnityEngine;

public class BackTomenu : MonoBehaviour
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.LoadLevel("introMain");
        }
	}
}
