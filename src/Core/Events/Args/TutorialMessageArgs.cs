/*
 * Event payload pairing a mission with script command data; its members match MissionMessageArgs
 * exactly.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.Events.Args
{
    public class TutorialMessageArgs : System.EventArgs
    {
        public Mission mission { get; set; }
        public DFScriptController.CommandData missionMessageData { get; set; }
    }
}
