/*
 * A component that persists across scenes and checks connectivity by fetching a web page, storing
 * the outcome in HasInternet. Awake publishes the instance as Shared, marks it false and starts
 * the first check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InternetConnectionChecker : MonoBehaviour
{
	public static InternetConnectionChecker Shared { get; private set; }
	
	
	public bool HasInternet { get; private set; }
	
	void Awake()
	{
		DontDestroyOnLoad( this.gameObject );
		Shared = this;

		HasInternet = false;
		TestConnection();
	}


	#region internet connection helpers
	
	public void TestConnection(Action<bool> callback = null)
	{
		// The coroutine is started by name, so its URL and completion action travel as one object
		// array. The check succeeds when there is no error and the body is non-empty, and
		// HasInternet is set before the callback runs.
		StartCoroutine( "WebRequest", new object[]{ "http://www.google.com", new Action<WWW>((www) =>
		{
			if( string.IsNullOrEmpty( www.error ) && !string.IsNullOrEmpty( www.text ) )
			{
				HasInternet = true;
			}
			else
			{
				HasInternet = false;
			}
			
			if( callback != null )
				callback( HasInternet );
		}) } );
	}
	
	/// <summary>
	/// The wait runs across frames, so the main thread goes on while the request runs.
	/// </summary>
	IEnumerator WebRequest(object[] p)
	{
		WWW www = new WWW( (string)p[0] );
		while( !www.isDone )
		{
			yield return null;
		}
		
		((Action<WWW>)p[1])( www );
	}
	#endregion
}
