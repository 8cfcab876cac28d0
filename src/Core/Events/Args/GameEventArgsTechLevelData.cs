/*
 * Event payload pairing ship data with a tech level record from the game state data.
 */
using JALNERO.Core.Data.Ship;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsTechLevelData : System.EventArgs
    {
        public ShipData shipData { get; set; }
        public JALNERO.Core.Data.GameState.StateData.TechLevelData techLevelData { get; set; }
    }
}
