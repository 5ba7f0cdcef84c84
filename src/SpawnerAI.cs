/// <summary>
/// An enemy structure that sends out units; the units tell it when they have reached their
/// formation (the FORMATION_COMPLETE state event).
/// </summary>
public class SpawnerAI : EnemyStructureAI
{
	public const string FORMATION_COMPLETE = "formationComplete";
}
