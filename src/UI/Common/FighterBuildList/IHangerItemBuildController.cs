using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.Common.FighterBuildList
{
    public interface IHangerItemBuildController
    {
        /// <summary>
        /// 
        /// Sets new build data for the displayers. This changes what the object itself is (where the root transform points to). (This is different from replacing it's models)
        /// Used e.g., when switching the type of object in a slot being dispalyed.
        /// 
        /// </summary>
        /// <param name="shipData">the new build ship data</param>
        void setNewBuild(ShipData shipData);

        void SetNewBuildAll(ShipData shipData);

        /// <summary>
        /// The carrier and the slot id together locate the hangar slot this controller builds for.
        /// </summary>
        ShipStock getCarrier();

        int getSlotId();

        bool ItemsAreFree();
    }
}
