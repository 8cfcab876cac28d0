/*
 * Event payload pairing a camera action type with a list of operations controls; the list starts
 * null.
 */
using System.Collections.Generic;
using JALNERO.Core.DFScript.Missions.Conditions;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsCamera : System.EventArgs
    {
        public List<OperationsControl> ops { get; set; }
        public CameraActionType actionType { get; set; }
    }
}
