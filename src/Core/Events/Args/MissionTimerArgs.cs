/*
 * Event payload carrying one mission timer reference.
 */
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.Events.Args
{
    public class MissionTimerArgs : System.EventArgs
    {
        public MissionTimer missionTimer { get; set; }
    }
}
