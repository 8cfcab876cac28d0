/*
 * What a camera focus command aims at: an item group or a preset wormhole.
 */
namespace JALNERO.Core.DFScript.Missions.Commands
{
    public enum CameraFocusTarget
    {
        ItemGroup,
        PresetSystemWormhole
    }
}
