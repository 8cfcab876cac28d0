/*
 * Groups ships into a squad and caches figures about them: a faction from the first member, the
 * smallest finite target acquisition range, turret damage per second and hull per flight mode from
 * AITools, and the members' centre. The centre is recomputed on read at most once per ticker
 * period. tidy prunes members and rebuilds every cache through setUpLists, which the constructor
 * also runs.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship.AI;

namespace JALNERO.Core.Tactical.TacticalAI
{
	public class Squad {

        public Faction f; //Faction
        public List<GameObject> memberGameObjects = new List<GameObject>();

        public List<OperationsControl> members;
        public Dictionary<FlightModes, float> dpsByTargetType;
        public Dictionary<FlightModes, float> armourByType;

        /// <summary>
        /// Infinity means no member has a finite range.
        /// </summary>
        public float aqRange = Mathf.Infinity;

        private Vector3 position = Vector3.zero;
        private Ticker positionTick;

        public float createdAt;

        private List<ShipStock> shipLaunchedSquadrons;
        private WeaponData fighterWeaponData;

        public Squad(List<OperationsControl> ships) {
            members = new List<OperationsControl>(ships);
            // The squad's faction is its members' at grouping; tidy drops those that change side.
            f = members.Count > 0 ? members[0].databaseShip.shipStock.getFaction() : null;
            createdAt = Time.time;
            setUpLists();
        }

        public float getAcquisitionRange() {
            return aqRange;
        }

        private void setUpLists() {
            memberGameObjects.Clear();

            for (int i = 0; i < members.Count; i++)
            {
                memberGameObjects.Add(members[i].gameObject);
                float tar = members[i].getTargetAcquisitionRange();
                if (!float.IsInfinity(tar))
                {
                    // Keeps the smallest finite range: members reporting 500, Infinity and 300
                    // leave 300.
                    if (float.IsInfinity(aqRange) || (aqRange > tar))
                    {
                        aqRange = tar;
                    }
                }
            }

            // Copy from AITools, so squads don't share its static totals.
            dpsByTargetType = AITools.getTurretTargetTypesFromShips(members);
            armourByType = AITools.getShipTypesAndArmour(members);

            // A new Ticker(0.5f) on each rebuild, followed by an immediate position update.
            positionTick = new Ticker(0.5f);

            updatePosition();
        }

        public List<OperationsControl> getSquadLaunchedFighters(AIControl.FighterSuitability suitability = AIControl.FighterSuitability.Any)
        {
            List<OperationsControl> squadronsAvailable = new List<OperationsControl>();
            for (var i = 0; i < members.Count; i++)
            {
                // Gathers, from every member's hangar, all fighters of the launched squadron
                // leaders matching the suitability.
                squadronsAvailable.AddRange(members[i].hangar.getAllFightersFromSquadronLeaders(members[i].hangar.getSuitableLaunchedFighters(suitability)));
            }
            return squadronsAvailable;
        }

        public Vector3 getPosition()
        {
            // Between ticks the cached centre is returned.
            if ((members.Count > 0) && positionTick.tick(true))
            { //Expensive to calculate every frame for every vessel targetted
                updatePosition();
            }
            return position;
        }

        public float getAge() {
            return Time.time - createdAt;
        }

        private void updatePosition()
        {
            if (members.Count > 0)
            {
                Vector3 n = new Vector3(0f, 0f, 0f);

                // Null members are dropped first; if none remain the previous position is kept.
                members.RemoveAll(item => item == null);

                if (members.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < members.Count; i++)
                {
                    n += members[i].transform.position;
                }
                // Plain average: members at (0,0,0) and (4,0,0) give (2,0,0).
                Vector3 n2 = n / (float)(members.Count);

                position = n2;
            }
        }

        internal void tidy() {
            // Nulls go in the first pass so the faction check below can read databaseShip on every
            // remaining member.
            members.RemoveAll(x => (x == null) || (x.databaseShip.shipStock.isDestroyed()));
            members.RemoveAll(x => (x.databaseShip.shipStock.getFaction() != f));

            setUpLists();
        }
    }
}
