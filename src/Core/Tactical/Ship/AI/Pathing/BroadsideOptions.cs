/*
 * Broadside sides for pathing: unset, port, or starboard.
 */
namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    public enum BroadsideOptions
    {
        Unset,
        Port,
        Starboard
    }
}
