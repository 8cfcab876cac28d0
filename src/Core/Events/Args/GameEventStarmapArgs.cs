/*
 * Event payload for a starmap event: a fleet, a star system location and an event name.
 */
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Events.Args
{
    public class GameEventStarmapArgs : System.EventArgs
    {
        public StarFleet fleet { get; set; }
        public StarSystem location { get; set; }
        public string eventName { get; set; }
    }
}
