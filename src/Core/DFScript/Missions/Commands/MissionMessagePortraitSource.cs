/*
 * Where a mission message portrait comes from: the source, the faction, or a selected portrait.
 */
namespace JALNERO.Core.DFScript.Missions.Commands
{
    public enum MissionMessagePortraitSource
    {
        UseSource,
        FactionImage,
        SelectPortrait
    }
}
