/*
 * What a label command attaches to: an item group or a preset wormhole.
 */
namespace JALNERO.Core.DFScript.Missions.Commands
{
    public enum LabelTargetType
    {
        ItemGroup,
        PresetSystemWormhole
    }
}
