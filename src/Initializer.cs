/*
 * Starts the Unibill billing system and signs in to Google Play Games, loading cloud saves after a
 * successful sign-in. Static flags stop overlapping billing starts and sign-ins. Sign-in is tried
 * only while the "social_login" preference is 1, its default, and a failed sign-in stores 0, so
 * later calls skip it.
 */
using UnityEngine;
using System;
using Unibill;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public static class Initializer
{
	static bool loggingIn = false;
	static bool unibillInitializing = false;
	
	#region init all
	public static void InitAllIfNeeded()
	{
		InitUnibill(OnUnibillInit);
		
		if( !loggingIn && PlayerPrefs.GetInt( "social_login", 1 ) == 1 )
		{
			InitSocial(success =>
			{
				Debug.Log("Social auth: " + (success ? Social.localUser.userName : "failed"));
				if (success) {
					CloudPlayerPrefs.useGoogleSave = true;
					CloudPlayerPrefs.Ptr().LoadFromCloud();
				}
			});
		}
	}
	#endregion

	#region facebook
	static void AfterFacebookInit(System.Action onSuccessfullLogin)
	{
	}
	
	static void LoginFacebook(System.Action onSuccessfullLogin = null)
	{
	}
	
	public static void InitFacebook(System.Action onSuccessfullLogin = null)
	{
	}
	#endregion

	#region unibill
	public static void InitUnibill(System.Action<UnibillState> onReady = null)
	{
		// When billing is already initialised or starting, onReady is not attached and this call
		// never invokes it.
		if( !Unibiller.Initialised && !unibillInitializing )
		{
			unibillInitializing = true;
			
			if( onReady != null )
				Unibiller.onBillerReady += onReady;
			
			Unibiller.Initialise( null );
		}
	}
	
	static void OnUnibillInit(UnibillState state)
	{
		// Detaches itself and clears the flag, so a later InitUnibill can start billing again if
		// it is not yet initialised.
		Unibiller.onBillerReady -= OnUnibillInit;
		unibillInitializing = false;
	}
	#endregion

	#region init social
	static bool firstSocialInit = true;

	public static void InitSocial(System.Action<bool> callback)
	{
		if( loggingIn )
		{
			Debug.LogError( "already logging in..." );
			return;
		}

		if( firstSocialInit )
		{
			// The Play Games platform is configured with saved games and activated once per
			// process.
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
			PlayGamesPlatform.InitializeInstance( config );
			PlayGamesPlatform.Activate();
			firstSocialInit = false;
		}

		if (!Social.localUser.authenticated)
		{
			loggingIn = true;

			Social.localUser.Authenticate(success =>
			{
				// The flag clears inside the callback, so InitSocial rejects calls until
				// authentication answers.
				loggingIn = false;
				PlayerPrefs.SetInt( "social_login", success ? 1 : 0 );
				PlayerPrefs.Save();
				callback( success );
            });
		}
		else
		{
			// An already signed-in user gets the callback at once, and the stored preference stays
			// unchanged.
			callback( true );
		}
	}
	#endregion
}
