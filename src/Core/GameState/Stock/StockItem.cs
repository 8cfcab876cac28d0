/*
 * Base for stock items, holding prefab name, cost, upgrade level, faction, status, scene pose and
 * the game data entry the item was made from. Status changes go through the virtual setStatus,
 * which destroy and removeFromScene both call, so a subclass override sees those changes too. The
 * destroyed and demo flags are what ShipStockSearch.run uses to drop items.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Starmap;
using JALNERO.Core.Data;

namespace JALNERO.Core.GameState.Stock
{
    public abstract class StockItem
    {
        public Vector3 position = new Vector3(0, 0, 0);
        public Quaternion rotation = Quaternion.identity;

        protected string _prefabName;
        protected int _cost;
        protected int _upgradeLevel = 1;
        protected Faction _faction;
        protected StockItemStatus _status;
        public GameObject createdGameObject;
        protected GameDataGlobal gameData;
        protected bool _isDemoItem;
        protected bool _destroyed = false;

        public static List<IStock<StockItem>> getStock(ShipStockSearch s)
        {
            return null;
        }

        public U getGameData<U>() where U : GameDataGlobal
        {
            // Explicit cast: a null gameData returns null, and data of another type throws
            // InvalidCastException.
            return (U) this.gameData;
        }

        public string getPrefabName()
        {
            return this._prefabName;
        }

        public int getCost()
        {
            return this._cost;
        }

        public void setCost(int cost)
        {
            this._cost = cost;
        }

        public virtual StockItemStatus getStatus()
        {
            return this._status;
        }

        public virtual void setStatus(StockItemStatus newStatus)
        {
            this._status = newStatus;
        }

        public Faction getFaction()
        {
            return this._faction;
        }

        public virtual void setFaction(Faction newFaction)
        {
            this._faction = newFaction;
        }

        public bool isDestroyed()
        {
            return _destroyed;
        }

        public virtual void setDemoItem(bool isDemoItemValue)
        {
            this._isDemoItem = isDemoItemValue;
        }

        public bool isDemoItem()
        {
            return this._isDemoItem;
        }

        public void setUpgradeLevel(int newLevel)
        {
            this._upgradeLevel = newLevel;
        }

        public int getUpgradeLevel()
        {
            return this._upgradeLevel;
        }

        public virtual void destroy()
        {
            // Sets the flag before the status, so an overriding setStatus already sees isDestroyed
            // as true.
            this._destroyed = true;
            this.setStatus(StockItemStatus.Destroyed);
        }

        public void removeFromScene(SceneRemoveMethod method)
        {
            // Only these three values act; any other value leaves the item unchanged.
            switch(method)
            {
                case SceneRemoveMethod.Destroyed:
                    this.destroy();
                    break;
                case SceneRemoveMethod.Dock:
                    this.setStatus(StockItemStatus.Docked);
                    break;
                case SceneRemoveMethod.ToHyperspace:
                    this.setStatus(StockItemStatus.Hyperspace);
                    break;
            }
        }

        public void setPosition(Vector3 pos, Quaternion rot)
        {
            this.position = pos;
            this.rotation = rot;
        }

        public static List<Faction> getFactions(List<StockItem> stockItems)
        {
            List<Faction> passbackFactions = new List<Faction>();
            // Returns each distinct faction once in first-seen order, compared with List.Contains,
            // and a null faction can appear once. Example: factions A, B, A give [A, B].
            for (int i = 0; i < stockItems.Count; i++)
            {
                if (passbackFactions.Contains(stockItems[i].getFaction()) == false)
                {
                    passbackFactions.Add(stockItems[i].getFaction());
                }
            }

            return passbackFactions;
        }
    }
}
