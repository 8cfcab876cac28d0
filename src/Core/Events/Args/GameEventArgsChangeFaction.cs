/*
 * Event payload for one operations control plus a captured flag, which is false unless set.
 */
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsChangeFaction : System.EventArgs
    {
        public OperationsControl ops { get; set; }
        public bool captured { get; set; }
    }
}
