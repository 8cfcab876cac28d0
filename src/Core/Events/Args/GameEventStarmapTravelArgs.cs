/*
 * Event payload for fleet travel, holding the departure and arrival star systems plus an event
 * name.
 */
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Events.Args
{
    public class GameEventStarmapTravelArgs : System.EventArgs
    {
        public StarFleet fleet { get; set; }
        public StarSystem depart { get; set; }
        public StarSystem arrive { get; set; }
        public string eventName { get; set; }
    }
}
