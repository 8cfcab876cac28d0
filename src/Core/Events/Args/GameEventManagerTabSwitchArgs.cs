/*
 * Event payload carrying the star system location for a manager tab switch.
 */
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Events.Args
{
    public class GameEventManagerTabSwitchArgs : System.EventArgs
    {
        public StarSystem location { get; set; }
    }
}
