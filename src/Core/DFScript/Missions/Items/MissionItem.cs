/*
 * Declares an empty mission item class with no fields or behaviour.
 */
namespace JALNERO.Core.DFScript.Missions.Items
{
    public class MissionItem
    {
    }
}
