/// <summary>
/// How an AI spawn node picks its lane. Read by name from the AI tree's "spawnType" parameter.
/// </summary>
public enum AI_SPAWN_TYPE
{
	INTERCEPT_NEAREST_ENEMY,
	ON_MOST_ALLIES,
	ON_MOST_ENEMIES,
	ON_OPEN_LANE
}
