/*
 * Keeps a team of ships' OperationsControl objects, with an optional leader and a flag recording
 * whether one is needed. Members are added once each, can be removed, looked up by index and
 * copied, and SetLeader and remove keep the leader flag in step. The team is saved as ship refName
 * strings and restored by looking those names up through ShipStock. It can also ask the match's
 * faction data for enemies and check whether every squadron behind its members is out of ammo.
 */
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.OrdersDirectorStateData.JobQueueItemStateData;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.AI {
    [Serializable]
    public class ActionTeam : IGameState<ActionTeamStateData> {
        public List<OperationsControl> members = new List<OperationsControl> ();
        [SerializeField]
        private OperationsControl leader;
        /// <summary>
        /// Set to true when SetLeader gets null or remove takes out the leader; import copies it
        /// from saved data as is.
        /// </summary>
        private bool needLeader = true;

        /// <summary>
        /// Match state captured at construction; GetEnemies reads faction relations from it.
        /// </summary>
        private GameState.State state = null;
        public ActionTeam(

            List<OperationsControl> opsList = null,
            OperationsControl newLeader = null) {

            // Duplicate entries are skipped. A ship becomes leader only if it equals newLeader, so
            // a newLeader absent from the list leaves the team leaderless with needLeader still
            // true.
            if (opsList == null)
                opsList = new List<OperationsControl>();
            for (int i = 0; i < opsList.Count; i++) {
                if (!(members.Contains(opsList[i])))
                    add(opsList[i], (opsList[i] == newLeader));
            }

            state = Service<SupervisorService>.GetInstance().match.state;
        }

        /// <summary>
        /// Copies the member list into a new list, so a later add or remove on either team leaves
        /// the other unchanged; the leader reference is shared.
        /// </summary>
        public ActionTeam Clone() {
            ActionTeam returnFor = new ActionTeam() {
                members = new List<OperationsControl>(members),
                leader = leader
            };
            return returnFor;
        }

        public OperationsControl getLeader() {
            return leader;
        }

        public void SetLeader(OperationsControl newLeader) {
            leader = newLeader;
            if (newLeader == null) {
                needLeader = true;
            }
            else {
                needLeader = false;
            }
        }

        /// <summary>
        /// A ship already on the team is not added again, but it can still be made leader.
        /// </summary>
        public void add(OperationsControl ops, bool makeLeader = false) {
            if (!(members.Contains(ops)))
                members.Add(ops);
            if (makeLeader)
                SetLeader(ops);
        }

        public void remove(OperationsControl ops) {
            members.Remove(ops);
            if (leader == ops) {
                leader = null;
                needLeader = true;
            }
        }

        public bool contains(OperationsControl ops) {
            return (members.Contains(ops));
        }

        public int indexOfShip(OperationsControl ops) {
            return members.IndexOf(ops);
        }

        public ActionTeamStateData exportStateData() {
            ActionTeamStateData returnFor = new ActionTeamStateData();

            for (int i = 0; i < members.Count; i++) {
                returnFor.members.Add(members[i].databaseShip.shipStock.refName);
            }

            if (leader != null) {
                returnFor.leader = leader.databaseShip.shipStock.refName;
            }

            returnFor.needLeader = needLeader;

            return returnFor;
        }

        /// <summary>
        /// Saved names whose stock or ops can't be found are skipped, and the ships that are found
        /// are appended to the current members.
        /// </summary>
        public void importStateData(ActionTeamStateData atsd) {
            ShipStock stock = null;
            OperationsControl ops = null;
            needLeader = atsd.needLeader;

            for (int i = 0; i < atsd.members.Count; i++) {
                stock = ShipStock.findByRefName(atsd.members[i]);
                if(stock != null && stock.ops != null) {
                    ops = ShipStock.findByRefName(atsd.members[i]).ops;
                    members.Add(ops);
                }
            }

            // The leader is written straight to the field, so needLeader comes only from the saved
            // flag.
            if(atsd.leader != "") {
                stock = ShipStock.findByRefName(atsd.leader);
                if(stock != null && stock.ops != null) {
                    leader = ShipStock.findByRefName(atsd.leader).ops;
                }
            }
        }

        /// <summary>
        /// Checks each member's own squadron, not the team list. It returns true only if every ship
        /// in all those squadrons reports ammoExhausted, and true for an empty team. For example,
        /// two members whose squadrons hold three and two ships give false as soon as any of the
        /// five still has ammo.
        /// </summary>
        public bool AmmoExhausted() {
            bool returnFor = true;
            List<OperationsControl> shipList = new List<OperationsControl>();
            for(int i = 0; i < members.Count;i++) {
                shipList = members[i].formationNode.getMyFormation(Formations.FormationType.Squadron).ships;
                for(int s = 0; s < shipList.Count; s++) {
                    if(returnFor && !shipList[s].ammoExhausted()) {
                        returnFor = false;
                    }
                }
            }
            return returnFor;
        }

        /// <summary>
        /// The faction comes from the first member only; with no members an empty list is returned.
        /// </summary>
        public List<Data.Faction> GetEnemies() {
            if (members.Count > 0) {
                return state.factionStates.factionDataCollection.getEnemies(members[0].databaseShip.shipStock.getFaction());
            }
            return new List<Data.Faction>();
        }

        public bool NeedLeader() {
            return needLeader;
        }
    }
}
