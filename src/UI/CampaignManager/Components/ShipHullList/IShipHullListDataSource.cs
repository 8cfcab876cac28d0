using System.Collections.Generic;
using JALNERO.Core.Data.Ship;

namespace JALNERO.UI.CampaignManager.Components.ShipHullList
{
    /// <summary>
    /// Data source that supplies a list of ShipData for a ship hull list.
    /// </summary>
    internal interface IShipHullListDataSource
    {
        List<ShipData> getData();
    }
}
