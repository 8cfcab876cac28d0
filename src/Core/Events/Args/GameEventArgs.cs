/*
 * General event payload with two settable values, one of them a faction.
 */
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgs : System.EventArgs
    {
        public ShipStock ss { get; set; }
        public Faction faction { get; set; }
    }
}
