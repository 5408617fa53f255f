using UnityEngine;

/// <summary>
/// An ice cream in a level. SessionIcecreams counts those taken in this session; the portal
/// menu sets it back to 0.
/// </summary>
public class Icecream : MonoBehaviour
{
	public static int SessionIcecreams = 0;
}
