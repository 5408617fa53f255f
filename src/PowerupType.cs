/// <summary>
/// The order sets the indices into Player's sprite names and the HUD indicators.
/// </summary>
public enum PowerupType
{
	INVINCIBILITY,
	DOUBLEJUMP,
	XRAY
}
