/*
 * Wraps a ship stock entry with the ShipData read from it. Its display name is the stock's own
 * name, or the localized data name when the stock field is null.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Stock;
using UnityEngine;

namespace JALNERO.Core.Database
{
	public class DatabaseShip
    {
		public DatabaseShip(ShipStock shipStock)
		{
			this.shipStock = shipStock;
			shipData = shipStock.getGameData<ShipData>();
		}

		public string getName()
		{
			if (shipStock != null)
			{
				return shipStock.getName();
			}
			return Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName);
		}

		public ShipStock shipStock;
		public ShipData shipData;
	}
}
