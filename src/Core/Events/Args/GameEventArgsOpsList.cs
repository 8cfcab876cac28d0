/*
 * Event payload carrying a list of operations controls; the list itself may be null.
 */
using System.Collections.Generic;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsOpsList : System.EventArgs
    {
        public List<OperationsControl> opsList { get; set; }
    }
}
