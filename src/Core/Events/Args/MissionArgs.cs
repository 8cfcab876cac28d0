/*
 * Event payload carrying one mission reference, which is null until assigned.
 */
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.Events.Args
{
    public class MissionArgs : System.EventArgs
    {
        public Mission mission { get; set; }
    }
}
