/*
 * Event payload with a star system location and one further settable value.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Events.Args
{
    public class GameEventWithdrawArgs : System.EventArgs
    {
        public Faction f { get; set; }
        public StarSystem location { get; set; }
    }
}
