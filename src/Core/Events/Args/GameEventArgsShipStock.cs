/*
 * Event payload carrying one ship stock entry under the name source.
 */
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsShipStock : System.EventArgs
    {
        public ShipStock source { get; set; }
    }
}
