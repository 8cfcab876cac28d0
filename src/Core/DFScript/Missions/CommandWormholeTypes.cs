/*
 * Wormhole kinds a mission command can refer to, including preset system wormholes.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum CommandWormholeTypes
    {
        Allied,
        Enemy,
        Neutral,
        PresetSystemWormhole
    }
}
