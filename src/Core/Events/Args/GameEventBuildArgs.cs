/*
 * Event payload pairing a shipyard, held through its interface, with a ship stock entry.
 */
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Interfaces;

namespace JALNERO.Core.Events.Args
{
    public class GameEventBuildArgs : System.EventArgs
    {
        public IShipyard shipyard { get; set; }
        public ShipStock ship { get; set; }
    }
}
