/*
 * Layouts for positioning spawned items: line, random, circles, or random within a radius.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum CommandPositionTypes
    {
        Line,
        Random,
        Circle,
        VerticalCircle,
        RandomRadius
    }
}
