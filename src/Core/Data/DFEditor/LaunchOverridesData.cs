namespace JALNERO.Core.Data.DFEditor
{
    using JALNERO.Core.Attributes;

    /// <summary>
    /// Editor settings for launching a mission as a test (MissionData.testOverrides). It holds no
    /// settings of its own yet; it is kept in mission files as an empty object.
    /// </summary>
    [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
    public class LaunchOverridesData : GameData
    {
    }
}
