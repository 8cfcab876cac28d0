/*
 * A shipyard bound to one star system, with no modules, no image, no confirm step and no loadout
 * costs, so cancelling a unit refunds the ship's tradeCost. Its faction comes from setFaction or
 * updateFaction.
 */
using System.Collections.Generic;

using JALNERO.Core.Starmap;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;

namespace JALNERO.Core.GameState.Stock.Shipyards
{
    public class LocationShipyard : GenericShipyard
    {
        private StarSystem location;
        private List<BuildData> buildData;
        private Faction f;

        public LocationShipyard(StarSystem location, State state)
        {
            this.location = location;
            // Sets the base class's state, which its build calculations need.
            this.state = state;

            // One build entry: Station weight class, rate multiplier 1, not off-map.
            buildData = new List<BuildData>() {
                new BuildData() {
                    buildRateMultiplier = 1f,
                    offMap = false,
                    weightClass = WeightClass.Station
                }
            };
        }

        public override List<ModuleStock> getShipyardModules()
        {
            // Returns a new empty list on each call, so nothing added to it is kept.
            return new List<ModuleStock>();
        }

        public override List<BuildData> getBuildData(bool includeUnpowered = true)
        {
            return this.buildData;
        }

        public override StarSystem getLocation()
        {
            return this.location;
        }

        public void updateFaction()
        {
            // Adopts the owner only when the system has exactly one. With none or several, the
            // previous faction, initially null, is kept.
            var owners = location.GetOwners();
            if (owners.Count == 1)
                f = owners[0];
        }

        public override Faction getFaction()
        {
            return this.f;
        }

        public override void setFaction(Faction newFaction)
        {
            this.f = newFaction;
        }

        public override UnityEngine.Sprite getImage()
        {
            return null;
        }

        public override bool includeConfirmStep()
        {
            return false;
        }

        public override bool includeLoadoutCosts()
        {
            return false;
        }

        public override float getRadiusViewModifier()
        {
            return 2.5f;
        }

        public override float getHeightViewModifier()
        {
            return 0.15f;
        }

        public override float getViewAngle()
        {
            return 100f;
        }
    }
}
