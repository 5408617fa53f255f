/// <summary>
/// States of an enemy; BaseEnemy starts each one at IDLE.
/// </summary>
public enum EnemyState
{
	IDLE,
	WALK,
	TURN,
	DIE
}
