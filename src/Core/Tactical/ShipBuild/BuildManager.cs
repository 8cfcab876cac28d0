/*
 * Ties a ship stock acting as a shipyard to its build data and a build queue for that shipyard.
 * update and Dispose are passed straight to the queue. Saved state holds the queue's state plus
 * the shipyard's reference name; import restores only the queue, so the manager must already have
 * been built for the matching shipyard.
 */
using System.Collections.Generic;
using JALNERO;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData;

namespace JALNERO.Core.Tactical.ShipBuild
{
    public class BuildManager : IGameState<BuildManagerStateData>
    {
        public List<BuildData> shipYardData;
        public BuildQueue buildQueue;
        public ShipStock shipyard;

        public BuildManager(ShipStock shipyard)
        {
            this.shipyard = shipyard;
            this.shipYardData = shipyard.shipyard.getBuildData(true);
            this.buildQueue = new BuildQueue(shipyard);
        }

        public void update()
        {
            this.buildQueue.update();
        }

        /// <summary>
        /// Returns each weight class found in the list once, in first-seen order; an empty list
        /// gives an empty result.
        /// </summary>
        public List<WeightClass> getWeightClasses(List<BuildData> bdList)
        {
            List<WeightClass> weightClasses = new List<WeightClass>();
            for (int i = 0; i < bdList.Count; i++)
            {
                if (!weightClasses.Contains(bdList[i].weightClass))
                {
                    weightClasses.Add(bdList[i].weightClass);
                }
            }

            return weightClasses;
        }

        public BuildManagerStateData exportStateData()
        {
            BuildManagerStateData stateData = new BuildManagerStateData();
            stateData.buildQueue = this.buildQueue.exportStateData();
            // Only the name is stored, not the stock itself.
            stateData.shipyard = this.shipyard.refName;
            return stateData;
        }

        public void importStateData(BuildManagerStateData bmsd)
        {
            this.buildQueue.importStateData(bmsd.buildQueue);
        }

        public void Dispose()
        {
            this.buildQueue.Dispose();
        }
    }
}
