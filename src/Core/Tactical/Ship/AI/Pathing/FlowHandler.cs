/*
 * Keeps the owning ship's pather list enteredFlowBoxes in step with the flow boxes of other ships
 * that this object's trigger overlaps. A box is added on trigger enter and removed on trigger
 * exit. init must run before any trigger event, because both handlers read ops. A ship whose
 * database movement speed is not above zero neither adds nor removes entries.
 */
using JALNERO.Core.Tactical.Ship.AI.Pathing;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI.Pathing
{
    [System.Serializable]
    public class FlowHandler : MonoBehaviour
    {
        public bool showDebug;
        private OperationsControl ops;

        public void init(OperationsControl ops)
        {
            this.ops = ops;
        }

        private FlowBox otherFlowBox;
        public void OnTriggerEnter(Collider other)
        {
            if (ops.databaseShip.shipData.flightCharacteristics.movementSpeed > 0)
            {
                otherFlowBox = other.gameObject.GetComponent<FlowBox>();
                // Boxes whose owner hull is marked for death are not added, and the Contains check
                // keeps each box in the list at most once.
                if(otherFlowBox != null && !otherFlowBox.ops.hull.markedForDeath && !ops.aiControl.pather.enteredFlowBoxes.Contains(otherFlowBox))
                {
                    ops.aiControl.pather.enteredFlowBoxes.Add(otherFlowBox);
                }
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (ops.databaseShip.shipData.flightCharacteristics.movementSpeed > 0)
            {
                otherFlowBox = other.gameObject.GetComponent<FlowBox>();
                if (otherFlowBox != null)
                {
                    if (ops.aiControl.pather.enteredFlowBoxes.Contains(otherFlowBox))
                    {
                        ops.aiControl.pather.enteredFlowBoxes.Remove(otherFlowBox);
                    }
                }
            }
        }
    }
}
