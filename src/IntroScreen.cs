/*
 * Controls the intro on the camera: it scales the intro object to the view width, slides in a next
 * button after a delay, and loads the next, skip or back scene. The scale goes into static
 * introScale, which IntroMesh reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IntroScreen : MonoBehaviour
{

	public GameObject intro;
	public GameObject nextButton;

	public string nextScene = string.Empty;
	public string skipScene = string.Empty;
	public string backScene = string.Empty;

	public float sceneDelay = 0.2f;
	public float buttonDelay = 5.2f;
	
	List<BaseAction> actions = new List<BaseAction>();
	Vector3 camSize;
	
	public static float introScale = 0.5f;
	
	bool loading = false;
	
	// Use this for initialization
	void Start()
	{
		// Half-width and half-height of the orthographic view in world units.
		camSize = new Vector3(GetComponent<Camera>().orthographicSize * GetComponent<Camera>().aspect, 
		                      GetComponent<Camera>().orthographicSize, 
		                      0f);
		
		Bounds b = intro.GetComponent<Renderer>().bounds;
		
		// For example, a view half-width of 5 and a renderer half-width of 10 give a scale of 0.5.
		introScale = camSize.x / b.extents.x;
        intro.transform.localScale = new Vector3(introScale, introScale, introScale);
		
		CreateButtonTransition(buttonDelay);
	}
	
	void CreateButtonTransition( float delayTime )
	{
        // The button starts 2 units below the bottom edge and 1.2 in from the right; it rises to
        // 1.2 above the bottom edge.
        nextButton.transform.localPosition = new Vector3(transform.localPosition.x + camSize.x - 1.2f, transform.localPosition.y - camSize.y - 2f, nextButton.transform.localPosition.z);

        ActionMoveTo actionMoveToButton = new ActionMoveTo(nextButton, new Vector3( transform.localPosition.x + camSize.x - 1.2f, 
                                                                                    transform.localPosition.y - camSize.y + 1.2f, 
                                                                                    nextButton.transform.localPosition.z), 0.9f);

		EaseElasticOutAction eeAct = new EaseElasticOutAction( actionMoveToButton, 0.5f );
		// The button waits delayTime, 5.2 seconds by default, then moves in with elastic easing.
		DelayAction delayButton = new DelayAction( eeAct, delayTime );
		
		actions.Add( delayButton );
	}
	
	// Update is called once per frame
	void Update() 
	{
		BaseAction.UpdateActions( actions );	
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.LoadLevel( backScene );
		}
	}
	
	public void NextIntro()
	{
		// The loading flag stops a second tap from starting another scene load.
		if (!loading) 
		{
			loading = true;
			actions.Clear();
			StartCoroutine("LoadNext");
		}
	}
	
	IEnumerator LoadNext () 
	{
		AsyncOperation async = Application.LoadLevelAsync( nextScene );
		// Activation is held back so the scene does not switch before sceneDelay seconds have
		// passed, even if it loads sooner.
		async.allowSceneActivation = false;
		yield return new WaitForSeconds(sceneDelay);
		async.allowSceneActivation = true;
		yield return async;
	}
	
	/// <summary>
	/// Unlike NextIntro, this has no loading guard and loads synchronously.
	/// </summary>
	public void SkipIntro()
    {
		actions.Clear();
		Application.LoadLevel( skipScene );
    }
}
