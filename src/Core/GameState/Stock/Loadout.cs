/*
 * Keeps a static registry of loadouts for each ShipData, where each loadout records which game
 * data item sits on which ship port. A Loadout registers itself when constructed and stays listed
 * until the static remove is called. set rebuilds its item list from attachable stock items.
 */
using System.Collections.Generic;

using UnityEngine;

using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Starmap;

namespace JALNERO.Core.GameState.Stock
{
    public class Loadout
    {
        /// <summary>
        /// Shared by all instances; every constructed Loadout is appended to the list for its
        /// ShipData.
        /// </summary>
        private static Dictionary<ShipData, List<Loadout>> listByShip = new Dictionary<ShipData, List<Loadout>>();

        public ShipData shipData;
        private List<LoadoutItem> items = new List<LoadoutItem>();
        public string name;

        public Loadout(ShipData sd)
        {
            this.shipData = sd;
            if (Loadout.listByShip.ContainsKey(sd) == false)
            {
                Loadout.listByShip.Add(sd, new List<Loadout>());
            }
            Loadout.listByShip[sd].Add(this);
        }

        public static List<Loadout> getForShipData(ShipData sd)
        {
            // When the ShipData is not registered, this returns a fresh empty list that is not
            // stored, so adding to it registers nothing.
            List<Loadout> passbackList;
            if (Loadout.listByShip.ContainsKey(sd) == true)
            {
                passbackList = Loadout.listByShip[sd];
            }
            else
            {
                passbackList = new List<Loadout>();
            }
            return passbackList;
        }

        public void add(StockItemAttachable sia)
        {
            LoadoutItem li = new LoadoutItem();

            // These are exact type checks. An item whose runtime type is neither ModuleStock nor
            // TurretStock, including a subclass of either, leaves li.item null but still gets its
            // port number.
            if(sia.GetType() == typeof(ModuleStock))
            {
                ModuleStock module = (ModuleStock)sia;
                li.item = ((ModuleStock)sia).getGameData<ModuleData>();
            }
            else if (sia.GetType() == typeof(TurretStock))
            {
                TurretStock turret = (TurretStock)sia;
                li.item = ((TurretStock)sia).getGameData<TurretData>();
            }

            li.portNumber = sia.getAttachedShipPort();

            items.Add(li);
        }

        public void set(List<StockItemAttachable> itemList)
        {
            items.Clear();
            for (int i = 0; i < itemList.Count; i++)
            {
                this.add(itemList[i]);
            }
        }

        public static void remove(Loadout l)
        {
            Loadout.listByShip[l.shipData].Remove(l);
        }

        public List<LoadoutItem> getItems()
        {
            return this.items;
        }
    }

    public class LoadoutItem
    {
        public GameDataGlobal item;
        public int portNumber;
    }
}
