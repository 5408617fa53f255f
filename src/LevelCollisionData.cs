using UnityEngine;

/// <summary>
/// The level grid as the enemies see it; Level is the one implementation.
/// </summary>
public interface LevelCollisionData
{
	byte GetData(int x, int y);
	Vector3 GetGroundPosition(Vector3 position);
	Vector3 GetGroundPositionWithDirection(Vector3 position, Vector3 direction);
}
