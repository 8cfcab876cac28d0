/*
 * Whether an attack uses all weapons' ranges or the maximum range.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum AttackRangeMode
    {
        AllWeapons,
        MaxRange
    }
}
