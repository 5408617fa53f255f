/// <summary>
/// The surface a saw runs on: TOP of the ground, BOTTOM of a ceiling, a wall to its LEFT or RIGHT side.
/// </summary>
public enum SawAxis
{
	TOP,
	BOTTOM,
	LEFT,
	RIGHT
}
