namespace JALNERO.UI.Common.ItemView
{
    /// <summary>
    /// FIXED_ANGLE is the zero value and so the default camera mode.
    /// </summary>
    public enum CameraMode
    {
        FIXED_ANGLE,
        OrbitX,
        Custom
    }
}
