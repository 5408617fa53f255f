/*
 * Builds the list of in-app purchase entries from the "xml/shop" resource, then adds special and
 * level-purchase entries for which Inapp.IsBought returns true. The single instance is created on
 * first Ptr call, and its constructor runs Load, so the list is filled before any caller can read
 * it. Callers read the shared list through GetInapps or look up one entry through GetInapp.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class InappManager
{
	#region singleton
	private InappManager()
	{
		Load( "xml/shop" );
	}

	static private InappManager ptr = null;
	/// <summary>
	/// Lazily creates the one instance; the first caller pays for parsing the XML.
	/// </summary>
	static public InappManager Ptr()
	{
		if( ptr == null )
		{
			ptr = new InappManager();
		}
		return ptr;
	}
	#endregion

	private List<Inapp> m_inapps = new List<Inapp>();

	public List<Inapp> GetInapps()
	{
		return m_inapps;
	}

	public Inapp GetInapp( string id )
	{
		foreach( Inapp inapp in m_inapps )
		{
			if( inapp.id == id )
			{
				return inapp;
			}
		}

		// An unknown id yields a fresh non-cosmetic entry with an empty atlas; it is not added to
		// the list.
		return new Inapp( id, false, string.Empty );
	}

	public void PurchaseAllCosmeticItems()
	{
		foreach( Inapp inapp in GetInapps() )
		{
			if( inapp.isCosmetic )
			{
				// Marks each cosmetic entry as owned by writing 1 under "inapp_" plus its id.
				CloudPlayerPrefs.Ptr().SetInt( "inapp_" + inapp.id, 1 );
			}
		}
	}

	public void Load(string path)
	{
		TextAsset val = Resources.Load(path) as TextAsset;
		// A missing resource returns early and leaves any previously loaded list untouched.
		if (!val)
		{
			Debug.Log( path + " not found" );
			return;
		}
		
		// Cleared only after the resource is found, so calling Load again replaces entries instead
		// of duplicating them.
		m_inapps.Clear();
		XMLNode node = XMLParser.Parse(val.text);
		ArrayList inapps = node.GetNodeList("inapps>0>inapp");
		foreach( XMLNode inapp in inapps) 
		{
			string id = string.Empty;
			string atlas = string.Empty;
			// An entry with no "cosmetic" param counts as cosmetic; a missing "id" param leaves
			// the id empty.
			bool isCosmetic = true;
			
			var paramNodes = inapp.GetNodeList("param");
			foreach( XMLNode param in paramNodes )
			{
				if( param.GetValue("@name") == "id" ) 
				{
					id = (string) param["@value"];
				}
				if( param.GetValue("@name") == "cosmetic" ) 
				{
					// The comparison ignores case, so "True" and "TRUE" both count; any other
					// value gives false.
					isCosmetic = ((string) param["@value"]).ToLower() == "true";
				}
				if( param.GetValue("@name") == "atlas" ) 
				{
					atlas = (string) param["@value"];
				}
			}
			
			Inapp myInApp = new Inapp( id, isCosmetic, atlas );
			{
				m_inapps.Add( myInApp );
			}
		}
		
		//special shop items
		int i = 1000;
		Inapp ia = null;
		// Tries ids SPECIAL_1000 through SPECIAL_1099 and keeps the ones whose IsBought returns
		// true.
		do
		{
			ia = new Inapp( "SPECIAL_" + i, false, string.Empty );
			if( ia.IsBought() )
			{
				{
					m_inapps.Add( ia );
				}
			}
			i++;
		}
		while( ia != null && i < 1100 );
		
		//add unlock all special
		m_inapps.Add( new Inapp( "SPECIAL_UNLOCK_ALL", false, string.Empty ) );
		
		//level purchase special
		i = 1;
		ia = null;
		// Tries PURCHASE_LEVEL1 through PURCHASE_LEVEL40; the id has no separator before the
		// number.
		do
		{
			ia = new Inapp( "PURCHASE_LEVEL" + i, false, string.Empty );
			if( ia.IsBought() )
			{
				{
					m_inapps.Add( ia );
				}
			}
			i++;
		}
		while( ia != null && i <= 40 );
	}
}
