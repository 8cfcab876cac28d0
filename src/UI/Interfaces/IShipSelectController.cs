using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.Interfaces
{
    public interface IShipSelectController
    {
        void selectShip(LoadoutData loadoutData);

        void selectShip(ShipData shipData);

        void selectShip(ShipStock shipStock);

        /// <summary>
        /// 
        /// Gets the ship spec, may be null, if the user didn't select a ship spec recently.
        /// </summary>
        /// <returns></returns>
        ShipData getSelectedShipData();

        /// <summary>
        /// 
        /// Gets the ship spec, may be null, if the user selected a complete state ship recently.
        /// 
        /// </summary>
        /// <returns></returns>
        ShipStock getSelectedShip();

        /// <summary>
        /// The selectShip overloads take a loadout, a spec or a stock item, and getSelectedDesign
        /// returns the loadout form.
        /// </summary>
        LoadoutData getSelectedDesign();
    }
}
