/*
 * Ways a mission command can choose the wormhole through which items spawn.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum CommandSpawnMethod
    {
        EnemyWormhole,
        AlliedWormhole,
        PlayerStartWormhole,
        AnyWormhole,
        PresetSystemWormhole
    }
}
