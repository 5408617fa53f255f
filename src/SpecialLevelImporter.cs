using UnityEngine;

/// <summary>
/// The special level scene's importer. The portal menu row names the level's particle system
/// here before it loads the scene.
/// </summary>
public class SpecialLevelImporter : MonoBehaviour
{
	public static string loadedParticleSystem = string.Empty;
}
