/*
 * Event payload carrying one mission condition through its interface, so any implementation fits.
 */
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.Events.Args
{
    public class MissionConditionArgs : System.EventArgs
    {
        public IMissionCondition missionCondition { get; set; }
    }
}
