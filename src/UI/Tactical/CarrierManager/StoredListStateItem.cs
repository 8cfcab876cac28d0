/*
 * Holds a list position, a squadron and a fighter type together, with no behaviour of its own.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class StoredListStateItem
    {
        public int position;
        public Squadron squadron;
        public ShipData fighterType;
    }
}
