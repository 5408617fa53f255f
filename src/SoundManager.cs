/// <summary>
/// The game's sounds and music by name. There is no audio device here, so it keeps what it last played.
/// </summary>
public class SoundManager
{
	static SoundManager instance = new SoundManager();

	public string lastSound;
	public string music;

	public static SoundManager Ptr()
	{
		return instance;
	}

	public void CheckpointSound()
	{
		lastSound = "checkpoint";
	}

	public void KeySound()
	{
		lastSound = "key";
	}

	public void Icecream3Sound()
	{
		lastSound = "icecream3";
	}

	public void EnemyDeathSound()
	{
		lastSound = "enemydeath";
	}

	public void PlayMenuMusic()
	{
		music = "menu";
	}
}
