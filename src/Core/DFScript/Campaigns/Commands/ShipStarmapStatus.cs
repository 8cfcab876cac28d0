/*
 * Whether a ship on the starmap is in normal space or in hyperspace.
 */
namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    public enum ShipStarmapStatus
    {
        NormalSpace,
        Hyperspace
    }
}
