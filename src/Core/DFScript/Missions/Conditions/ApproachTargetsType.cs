/*
 * What an approach condition targets: a faction or an item group.
 */
namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public enum ApproachTargetsType
    {
        Faction,
        ItemGroup
    }
}
