using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Holds one AbilityTracker per module fitted to the ship (made when the ship is built from
    /// its stock, or added later) and updates them every frame. Abilities are activated by orders
    /// (ability buttons, scripts); this class only runs their timing.
    /// </summary>
    public class AbilityController
    {
        private OperationsControl ops;
        private List<AbilityTracker> trackers = new List<AbilityTracker>();

        public AbilityController(OperationsControl ops)
        {
            this.ops = ops;

            if (ops.databaseShip != null && ops.databaseShip.shipStock != null)
            {
                foreach (KeyValuePair<int, ModuleStock> module in ops.databaseShip.shipStock.getAllAttached<ModuleStock>())
                {
                    addAbilityTracker(module.Value);
                }
            }
        }

        /// <summary>
        /// Returns the module's tracker, making it first if the module has none yet.
        /// </summary>
        public AbilityTracker addAbilityTracker(ModuleStock moduleStock)
        {
            for (int i = 0; i < trackers.Count; i++)
            {
                if (trackers[i].moduleStock == moduleStock)
                {
                    return trackers[i];
                }
            }

            AbilityTracker tracker = new AbilityTracker(moduleStock, getLocation());
            trackers.Add(tracker);
            return tracker;
        }

        public List<AbilityTracker> getTrackers()
        {
            return trackers;
        }

        public void update()
        {
            // Trackers of modules taken off the ship (or destroyed with it) are dropped.
            trackers.RemoveAll(x => x.moduleStock.getAttachedShip() == null);

            for (int i = 0; i < trackers.Count; i++)
            {
                trackers[i].update();
            }
        }

        private StarSystem getLocation()
        {
            StarSystem location = null;
            if (ops.databaseShip != null && ops.databaseShip.shipStock != null)
            {
                location = ops.databaseShip.shipStock.getLocation();
            }

            if (location == null)
            {
                Match match = Service<SupervisorService>.GetInstance().match;
                if (match != null)
                {
                    location = match.state.getTacticalSystem();
                }
            }
            return location;
        }
    }
}
