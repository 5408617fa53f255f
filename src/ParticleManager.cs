using UnityEngine;

/// <summary>
/// The particle effects: Sparkle for pick-ups, Die for enemy deaths. Nothing draws here, so each effect
/// keeps the particles it emitted and where and in what colour the last burst was.
/// </summary>
public class ParticleManager
{
	public static ParticleManager Sparkle = new ParticleManager();
	public static ParticleManager Die = new ParticleManager();

	public int emitted;
	public Vector3 lastPosition;
	public Color lastColor;

	public void SmallEffect(Vector3 position)
	{
		Emit(position, 8, Color.white);
	}

	public void KeyEffect(Vector3 position)
	{
		Emit(position, 24, Color.white);
	}

	public void MediumEffect(Vector3 position)
	{
		Emit(position, 12, Color.white);
	}

	public void PowerupEffect(Vector3 position)
	{
		Emit(position, 16, Color.white);
	}

	public void DestroyEffect(Vector3 position, Color color)
	{
		Emit(position, 20, color);
	}

	void Emit(Vector3 position, int count, Color color)
	{
		emitted += count;
		lastPosition = position;
		lastColor = color;
	}
}
