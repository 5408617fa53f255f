/// <summary>
/// One in-app product of the shop catalogue; a bought one is marked inapp_&lt;id&gt; in the personal store.
/// </summary>
public class Inapp
{
	public string id;
	public bool isCosmetic;
	public string atlas;

	public Inapp( string id, bool isCosmetic, string atlas )
	{
		this.id = id;
		this.isCosmetic = isCosmetic;
		this.atlas = atlas;
	}

	public bool IsBought()
	{
		return CloudPlayerPrefs.Ptr().GetInt( "inapp_" + id, 0 ) == 1;
	}
}
