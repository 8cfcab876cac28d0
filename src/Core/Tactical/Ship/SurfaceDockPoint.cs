/*
 * Unity component for one docking spot on a ship, tracking the ship that holds it and an ordered
 * queue of ships waiting for it. Its point types decide which other point types it pairs with, and
 * its approach setting gives the axis to come in along. Occupancy, queue and effect state are
 * saved and restored by ship refName rather than by reference. Mining reads inUseBy on DrillSite
 * and ResourceReceive points to find ships being served.
 */
using System.Collections.Generic;
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData.SurfaceDockStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using JALNERO.Core.Data;

namespace JALNERO.Core.Tactical.Ship {
    public class SurfaceDockPoint : MonoBehaviour, ITargettablePart, IGameState<SurfaceDockPointStateData> {
        /// <summary>
        /// Lets activateFX and deactivateFX act only on a real change, and is saved with the state.
        /// </summary>
        private bool fxOn = false;

        public OperationsControl inUseBy;
        /// <summary>
        /// Order is the waiting order; GetQueuePosition returns the list index.
        /// </summary>
        private List<OperationsControl> queuedUsers = new List<OperationsControl>();

        public int GetQueueLength() {
            return queuedUsers.Count;
        }

        [Header("Airlocks and dockpoints")]
        public int dockPointId;

        /// <summary>
        /// A point may have several types; each maps to its counterpart in
        /// setUpCompatibleConnectorTypes.
        /// </summary>
        public List<PointType> pointType = new List<PointType>() { PointType.Pad };
        public enum PointType {
            Pad,
            Airlock,
            Drill,
            DrillSite,
            ResourceExit,
            ResourceReceive
        }

        public ApproachVector approachVector = ApproachVector.Yp;
        public enum ApproachVector {
            Xp,
            Xn,
            Yp,
            Yn,
            Zp,
            Zn
        }

        public List<SimpleFXController> simpleFx = new List<SimpleFXController>();
        public OperationsControl ops;

        /// <summary>
        /// Ships are stored by refName; null queue entries are skipped.
        /// </summary>
        public SurfaceDockPointStateData exportStateData() {
            SurfaceDockPointStateData sdpsd = new SurfaceDockPointStateData();
            sdpsd.fxOn = fxOn;
            if (inUseBy!=null) {
                sdpsd.inUseBy = inUseBy.databaseShip.shipStock.refName;
            }
            for (int i=0;i<queuedUsers.Count;i++) {
                if (queuedUsers[i] != null) {
                    sdpsd.queuedUsers.Add(queuedUsers[i].databaseShip.shipStock.refName);
                }
            }
            return sdpsd;
        }

        /// <summary>
        /// Names that findByRefName cannot resolve are dropped. An empty inUseBy leaves the current
        /// occupant as it is. Queue entries are appended to the existing list.
        /// </summary>
        public void importStateData(SurfaceDockPointStateData sdsd) {
            fxOn = sdsd.fxOn;
            ShipStock ss;
            if (sdsd.inUseBy != "") {
                ss = ShipStock.findByRefName(sdsd.inUseBy);
                if (ss != null) {
                    inUseBy = ss.ops;
                }
            }
            for (int i=0;i<sdsd.queuedUsers.Count;i++) {
                ss = ShipStock.findByRefName(sdsd.queuedUsers[i]);
                if (ss != null) {
                    queuedUsers.Add(ss.ops);
                }
            }
        }

        /// <summary>
        /// Null entries are purged first so they neither count toward queue length nor shift
        /// positions.
        /// </summary>
        public void AddToQueueIfNotPresent(OperationsControl otherOps) {
            queuedUsers.RemoveAll(item => item == null);
            if (!queuedUsers.Contains(otherOps)) {
                queuedUsers.Add(otherOps);
            }
        }

        public void RemoveFromQueue(OperationsControl otherOps) {
            queuedUsers.RemoveAll(item => item == null);
            if (queuedUsers.Contains(otherOps)) {
                queuedUsers.Remove(otherOps);
            }
        }

        /// <summary>
        /// A ship not in the queue gets 0, the same as the head. For queue [A, B], B gets 1 and any
        /// other ship gets 0.
        /// </summary>
        public int GetQueuePosition(OperationsControl otherOps) {
            int position = queuedUsers.IndexOf(otherOps);
            if (position == -1) {
                // If the other ops is not found, they are not in the queue, and they can enter whenever
                position = 0;
            }
            return position;
        }

        public void activateFX() {
            if (!fxOn) {
                for (int i = 0; i < simpleFx.Count; i++) {
                    simpleFx[i].activate();
                }
                fxOn = true;
            }
        }

        public void deactivateFX() {
            if (fxOn) {
                for (int i = 0; i < simpleFx.Count; i++) {
                    simpleFx[i].deActivate();
                }
                fxOn = false;
            }
        }

        /// <summary>
        /// Must run before getCompatibleConnectorTypes is used; until then that list is empty.
        /// </summary>
        public void init(OperationsControl ops) {
            this.ops = ops;
            setUpCompatibleConnectorTypes();
        }

        public OperationsControl getOps() {
            return ops;
        }

        public GameObject getGameObject() {
            return gameObject;
        }

        /// <summary>
        /// As a targettable part, a dock point has no game data or hull of its own, so these return
        /// null.
        /// </summary>
        public GameData getGameData() {
            return null;
        }

        IList<PointType> compatibleConnectors = new List<PointType>();
        /// <summary>
        /// Pairs are Pad with Airlock, Drill with DrillSite, and ResourceReceive with ResourceExit.
        /// For example, a point typed [Drill] accepts only DrillSite. A type listed twice adds its
        /// counterpart twice.
        /// </summary>
        private void setUpCompatibleConnectorTypes() {
            List<PointType> newCompatibleConnectors = new List<PointType>();
            for (int i = 0; i < pointType.Count; i++) {
                switch (pointType[i]) {
                    case PointType.Pad:
                        newCompatibleConnectors.Add(PointType.Airlock);
                        break;
                    case PointType.Airlock:
                        newCompatibleConnectors.Add(PointType.Pad);
                        break;
                    case PointType.Drill:
                        newCompatibleConnectors.Add(PointType.DrillSite);
                        break;
                    case PointType.DrillSite:
                        newCompatibleConnectors.Add(PointType.Drill);
                        break;
                    case PointType.ResourceReceive:
                        newCompatibleConnectors.Add(PointType.ResourceExit);
                        break;
                    case PointType.ResourceExit:
                        newCompatibleConnectors.Add(PointType.ResourceReceive);
                        break;
                }
            }
            // Make read-only to ensure it doesn't change
            compatibleConnectors = newCompatibleConnectors.AsReadOnly();
        }

        public IList<PointType> getCompatibleConnectorTypes() {
            return compatibleConnectors;
        }


        /// <summary>
        /// Turns the enum into a unit vector along one axis; Yp, the default, gives (0, 1, 0).
        /// </summary>
        public Vector3 getBaseApproachVector() {
            Vector3 output = Vector3.zero;
            switch (approachVector) {
                case ApproachVector.Xp:
                    output = new Vector3(1, 0, 0);
                    break;
                case ApproachVector.Xn:
                    output = new Vector3(-1, 0, 0);
                    break;
                case ApproachVector.Yp:
                    output = new Vector3(0, 1, 0);
                    break;
                case ApproachVector.Yn:
                    output = new Vector3(0, -1, 0);
                    break;
                case ApproachVector.Zp:
                    output = new Vector3(0, 0, 1);
                    break;
                case ApproachVector.Zn:
                    output = new Vector3(0, 0, -1);
                    break;
            }
            return output;
        }

        public Hull getHullObject() {
            return null;
        }

        /// <summary>
        /// The id is built on the first call and cached, such as refName plus "|hangarPoint3" for
        /// dockPointId 3. Later changes to dockPointId are not reflected.
        /// </summary>
        private string targettablePartId = "";
        public string getId() {
            if (targettablePartId == "") {
                targettablePartId = getOps().databaseShip.shipStock.refName + "|hangarPoint" + dockPointId;
            }
            return targettablePartId;
        }
    }
}
