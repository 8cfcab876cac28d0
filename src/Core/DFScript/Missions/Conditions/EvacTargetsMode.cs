/*
 * Whether an evacuation condition counts item groups or a number of ships.
 */
namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public enum EvacTargetsMode
    {
        ItemGroups,
        ShipCount
    }
}
