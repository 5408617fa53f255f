/// <summary>
/// Tile codes of the level grid: 0 is empty, 1 to 99 are solid blocks, 100 and up are slopes (solid too,
/// but walkers and saws turn at them).
/// </summary>
public static class CollidableNode
{
	public const byte FirstSlope = 100;

	public static bool IsSlope(byte node)
	{
		return node >= FirstSlope;
	}
}
