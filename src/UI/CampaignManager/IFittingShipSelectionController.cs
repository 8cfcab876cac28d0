/*
 * Contract for a fitting screen's selection state: a selected ShipStock and LoadoutData, the
 * selected ship's ports, and separate selected and hovered ports, each of which can be set and
 * read back. Ports are typed as global::ReplaceMe.
 */
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.CampaignManager
{
    public interface IFittingShipSelectionController
    {
        void setSelectedShip(ShipStock ship);

        ShipStock getSelectedShip();

        void setSelectedLoadout(LoadoutData loadoutData);

        LoadoutData getSelectedLoadout();

        global::ReplaceMe[] getSelectedShipPorts();

        void setSelectedPort(global::ReplaceMe port);

        global::ReplaceMe getSelectedPort();

        void setHoverPort(global::ReplaceMe port);

        global::ReplaceMe getHoverPort();
    }
}
