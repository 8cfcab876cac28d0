/*
 * Who a mission message comes from: an item group, a found ship, or no one.
 */
namespace JALNERO.Core.DFScript.Missions.Commands
{
    public enum MissionMessageSource
    {
        ItemGroup,
        FindShip,
        None
    }
}
