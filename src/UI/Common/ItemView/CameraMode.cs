namespace JALNERO.UI.Common.ItemView
{
    /// <summary>
    /// OrbitX is the zero value and so the default camera mode.
    /// </summary>
    public enum CameraMode
    {
        OrbitX,
        Custom
    }
}
