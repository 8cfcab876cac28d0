/*
 * Hangar launch modes: launch when full, launch when ready, hold, or recall.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum HangarLaunchMode
    {
        WhenFull,
        WhenReady,
        Hold,
        Recall
    }
}
