/*
 * Declares the source a ship hull list reads its ships from.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.Ship;

namespace JALNERO.UI.CampaignManager.Components {
  
  public interface IShipHullListDataSource {

    List<ShipData> getData();
      
  }
}
