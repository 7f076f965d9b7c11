/// <summary>
/// Keys of GameStats; only GameState and ShowZombieCounter start with a stored value.
/// </summary>
public enum EnumGameStats
{
	ShowWindow,
	GameState,
	ShowZombieCounter,
	EnemyCount,
	ZombieHordeMeter
}
