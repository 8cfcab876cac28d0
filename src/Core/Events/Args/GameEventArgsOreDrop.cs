/*
 * Event payload carrying an integer ore amount and a faction.
 */
using JALNERO.Core.Data;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsOreDrop : System.EventArgs
    {
        public int amount { get; set; }
        public Faction faction { get; set; }
    }
}
