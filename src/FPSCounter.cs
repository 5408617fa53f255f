/*
 * Shows an FPS label from the average of the last 20 DeltaTime.time values, kept in a ring buffer
 * filled once per Update.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {

	int index = 0;
	private float[] previousDeltaTimes = new float[20];
	
	private float minFPS = 60;
	int currentFPS = 0;
	
	// Use this for initialization
	void Start () 
	{
		
	}

	int CalculateFPS()
	{
		previousDeltaTimes[index] = DeltaTime.time;
		index ++;

		if(index >= 20) index = 0;

		float total =0;
		for (int i = 0; i < 20; ++i) 
		{
			total += previousDeltaTimes[i];
		}

		// Empty slots count as zero until 20 frames have passed: one 0.02 s frame gives a 0.001
		// average, shown as 1000.
		float average = total / 20;
		float fps = 1 / average;

		return (int)fps;
	}
	
	// Update is called once per frame
	void Update () 
	{
		currentFPS = CalculateFPS();
	}
	
	void OnGUI()
	{
		GUILayout.Label(currentFPS + " FPS");
	}
}
