/*
 * Event payload for an order given to selected operations controls, with its targets and job type.
 */
using System.Collections.Generic;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsOrderInfo : System.EventArgs
    {
        public List<OperationsControl> selectedOps { get; set; }
        public List<GameObject> target { get; set; }
        public List<ITargettablePart> targetPart { get; set; }
        public Job jobType;
        /// <summary>
        /// Public field explicitly set to false; jobType beside it is also a field, not a property.
        /// </summary>
        public bool silent = false;
    }
}
