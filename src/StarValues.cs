/// <summary>
/// The ice creams each of the three stars of the level being played asks for; the pause screen shows them.
/// </summary>
public static class StarValues
{
	public static int star1;
	public static int star2;
	public static int star3;
}
