/*
 * Camera actions a mission condition can perform, from focusing on an item group to strafing.
 */
namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public enum CameraActionType
    {
        ItemGroupFocus,
        Rotate,
        Zoom,
        Strafe,
        VerticalStrafe
    }
}
