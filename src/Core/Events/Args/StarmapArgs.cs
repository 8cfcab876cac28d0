/*
 * Event payload carrying one star system location.
 */
using JALNERO.Core.Starmap;

namespace JALNERO.Core.Events.Args
{
    public class StarmapArgs : System.EventArgs
    {
        public StarSystem location { get; set; }
    }
}
