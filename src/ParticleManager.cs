using UnityEngine;

/// <summary>
/// The particle effects: Sparkle for pick-ups, Die for enemy deaths. Nothing draws here, so each effect
/// keeps the count of the particles it emitted.
/// </summary>
public class ParticleManager
{
	public static ParticleManager Sparkle = new ParticleManager();
	public static ParticleManager Die = new ParticleManager();

	public int emitted;

	public void SmallEffect(Vector3 position)
	{
		Emit(8);
	}

	public void KeyEffect(Vector3 position)
	{
		Emit(24);
	}

	public void MediumEffect(Vector3 position)
	{
		Emit(12);
	}

	public void PowerupEffect(Vector3 position)
	{
		Emit(16);
	}

	public void DestroyEffect(Vector3 position, Color color)
	{
		Emit(20);
	}

	void Emit(int count)
	{
		emitted += count;
	}
}
