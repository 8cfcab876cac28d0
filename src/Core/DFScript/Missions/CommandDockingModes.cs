/*
 * Docking modes a mission command can set, from default docking to none.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum CommandDockingModes
    {
        Default,
        DefaultWithoutCapture,
        SpecificGroup,
        SpecificType,
        None
    }
}
