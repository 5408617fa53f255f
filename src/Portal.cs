/*
 * Shows the world-map portal only when level 21 is unlocked, labels it with collected over maximum
 * portal stars, and spins its three rings at different rates. Opening it starts the camera
 * animation, hides the HUD groups, then loads the PortalMenu scene 0.3 seconds later.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
	
	public Transform inner;
	public Transform mid;
	public Transform outer;	
	public GameObject portalRoot;
		
	float angle;
	
	bool locked = false;
	
	public tk2dTextMesh starLabel;	

	// Use this for initialization
	void Start ()
	{
		locked = LevelManager.IsLevelLocked(21);
		if(locked)
		{
			portalRoot.SetActive(false);
		}
		else
		{		
			portalRoot.SetActive(true);
			int portalStars = CloudPlayerPrefs.Ptr().GetInt("portal_stars_collected", 0);
			int portalStarsMax = CloudPlayerPrefs.Ptr().GetInt("portal_stars_mx", 0);
			// A saved maximum of zero, the default when the key is absent, shows the placeholder
			// instead of a fraction.
			if(portalStarsMax > 0)
			{
				starLabel.text = portalStars + "/" + portalStarsMax;
			}
			else
			{
				starLabel.text = "xx/xx";
			}
			starLabel.Commit();
		}
	}
	
	public float speed = 10;
	
	// Update is called once per frame
	void Update ()
	{
		if(!locked)
		{
			angle += DeltaTime.time * speed;
			
			// With speed 10, one second of DeltaTime gives 10 degrees base, so the rings sit at
			// 15, 4 and 2 degrees.
			inner.localRotation = Quaternion.Euler (new Vector3(0, 0, angle * 1.5f));
			mid.localRotation = 	Quaternion.Euler (new Vector3(0, 0, angle * .4f));
			outer.localRotation = 	Quaternion.Euler (new Vector3(0, 0, angle * .2f));
		}
	}	
	
	public void OpenPortalMenu()
	{
		WorldCameraController.shared.LoadAnimation();
		
		// Removes the cam before level change so we get the achievement correctly next time a level completes
		AchievementManager.Ptr().cam = null;
		
		// Invoke finds StartActualLoad by its name string, so renaming that method breaks this
		// call.
		Invoke("StartActualLoad", .3f);
		WorldMapHUDManager.shared.buttonBase.SetActive(false);
		WorldMapHUDManager.shared.icecreamBase.SetActive(false);
		WorldMapHUDManager.shared.starBase.SetActive(false);		
	}
	
	void StartActualLoad()
	{
		Resources.UnloadUnusedAssets();
		Application.LoadLevel("PortalMenu");		
	}
}
