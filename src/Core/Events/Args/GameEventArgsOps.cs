/*
 * Event payload with one source operations control and a separate list of operations controls;
 * both start null.
 */
using System.Collections.Generic;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsOps : System.EventArgs
    {
        public OperationsControl source { get; set; }
        public List<OperationsControl> ops { get; set; }
    }
}
