/*
 * Controls the shop popup. It hides the HUD and the Everyplay object while open, and swaps the
 * item list for an info panel on request. On close it restores the HUD, restarts the player's run,
 * may start an Everyplay recording, and saves the toggle state.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ItemShop : MonoBehaviour {
	
	public GameObject leftHUD;
	public GameObject rightHUD;
	public GameObject everyPlay;
	public GameObject info;
	public TextMeshPro infoText;
	public tk2dSprite infoSprite;
	
	public ToggleSlider everyPlayToggle;
	
	public List<GameObject> items = new List<GameObject>();

	void Start()
	{
		leftHUD.SetActive(false);
		rightHUD.SetActive(false);
		everyPlay.SetActive( false );
	}
	
	// Update is called once per frame
	void Update () 
	{	
		// Escape is ignored while the poll is paused or a loading popup is open, and it closes the
		// innermost layer first: the info panel, then the purchase popup, then the shop.
		if (!Singleton<PollFishHelper>.Ptr().IsPaused && Input.GetKeyDown(KeyCode.Escape) && !LoadingPopup.IsOpen())
		{
			if( info.activeInHierarchy )
			{
				OnInfoBack();
				return;
			}
			
			if( PurchasePopup.IsOpen() )
			{
				PurchasePopup.ClosePopup();
				return;
			}
			
			GetComponent<Popup>().ForceClose();
		}
	}
	
	public void OnClose()
	{
		leftHUD.SetActive(true);
		rightHUD.SetActive(true);
		Popup popup = GetComponent<Popup>();
		popup.cam.GetComponent<CameraFollow>().player.StartRun();
		
		if( everyPlayToggle != null )
		{
			if( Everyplay.IsSupported() && Everyplay.IsRecordingSupported() && everyPlayToggle.active )
			{
				Everyplay.StartRecording();
				Debug.Log( "Started recording" );
			}

			// The setting is saved whenever the toggle exists, even where recording is
			// unsupported.
			CloudPlayerPrefs.Ptr().SetInt( "EVERYPLAY_ENABLED", everyPlayToggle.active ? 1 : 0  );
		}
	}
	
	public void OnInfoBack()
	{
		if( info.activeInHierarchy )
		{
			info.SetActive( false );
			for( int i=0;i<items.Count;i++ )
			{
				// Every item is reactivated, whatever state it had before ShowInfo.
				items[i].SetActive(true);
			}
		}
	}
	
	public void ShowInfo1()
	{
		ShowInfo( "STAR_INFO", "starPowupIcon");
	}
	
	public void ShowInfo2()
	{
		ShowInfo( "DOUBLE_JUMP_INFO", "doublejump");
	}
	
	public void ShowInfo3()
	{
		ShowInfo( "XRAY_INFO", "xray");
	}
	
	void ShowInfo( string textID, string spriteName )
	{
		// textID is a localization key, and spriteName names the tk2d sprite shown beside the
		// text.
		infoText.text = Localization.GetLocalizedString(textID);
		infoSprite.SetSprite( spriteName );
		info.SetActive( true );
		
		for( int i=0;i<items.Count;i++ )
		{
			items[i].SetActive(false);
		}
	}
}
