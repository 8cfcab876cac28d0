/*
 * Event payload carrying one shipyard through the shipyard interface.
 */
using JALNERO.Core.GameState.Stock.Interfaces;

namespace JALNERO.Core.Events.Args
{
    public class GameEventShipyardArgs : System.EventArgs
    {
        public IShipyard shipyard { get; set; }
    }
}
