/*
 * Marks a dock or launch spot on a ship; Hangar's constructor collects these children and sorts
 * them by pointType. As an ITargettablePart it finds its owning OperationsControl lazily from its
 * parents.
 */
using UnityEngine;
using UnityEngine.Events;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship.Formations;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical;
using static JALNERO.Core.Tactical.TacticalAI.Orders;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;

namespace JALNERO.Core.Tactical.Ship
{
    public class HangarPoint : MonoBehaviour, ITargettablePart
    {
        public enum PointType
        {
            Dock,
            Launch
        }

        public PointType pointType;
        public OperationsControl ops;
        public int hangarId;

        public OperationsControl getOps()
        {
            if (ops == null)
            {
                ops = gameObject.GetComponentInParent<OperationsControl>();
            }
            return ops;
        }

        public GameObject getGameObject()
        {
            return gameObject;
        }

        public GameData getGameData()
        {
            return null;
        }

        public Hull getHullObject()
        {
            return null;
        }

        private string targettablePartId = "";
        /// <summary>
        /// Builds the id once from the owner's stock refName plus hangarId and caches it, so the
        /// owner must have a stock on the first call.
        /// </summary>
        public string getId()
        {
            if (targettablePartId == "")
            {
                targettablePartId = getOps().databaseShip.shipStock.refName + "|hangarPoint" + hangarId;
            }

            return targettablePartId;
        }

        public int GetQueueLength()
        {
            return 0;
        }
    }
}
