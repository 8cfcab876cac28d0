/*
 * Special faction roles: none, player, default enemy, or world faction.
 */
namespace JALNERO.Core.Data
{
    public enum FactionUniqueType
    {
        None,
        Player,
        DefaultEnemy,
        WorldFaction
    }
}
