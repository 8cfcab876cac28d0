/*
 * Range within which a ship passively acquires targets: unlimited, weapons range, or custom.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum PassiveTargetAcquisitionRange
    {
        Unlimited,
        WeaponsRange,
        Custom
    }
}
