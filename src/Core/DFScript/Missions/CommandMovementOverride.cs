/*
 * Movement overrides for a mission command: default, immobilised, or rotation only.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum CommandMovementOverride
    {
        Default,
        Immobilised,
        RotateOnly
    }
}
