/*
 * A turret stock item whose TurretData is looked up by prefab name. Construction sets its upgrade
 * level from the faction's tech, its hull, cost and damage log, then registers it in a shared
 * static cache. Hull stays between a minimum and a maximum, and the maximum grows with the
 * attached ship's buffs.
 */
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock.Item.Ship;
using System;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock
{
    public class TurretStock : StockItemAttachable, IStock<TurretStock>, IStockHull
    {
        private float hull;
        private float minHull;
        public static Cache<TurretStock> cache = new Cache<TurretStock>();

        public TurretStock(string newPrefabName, Faction faction, State state)
        {
            this.state = state;
            _prefabName = newPrefabName;
            setFaction(faction);

            gameData = GameDataGlobal.find<TurretData>(newPrefabName); //set game data first so can get at values
            // The tech level is looked up per faction, so setFaction must run before this line.
            this.setUpgradeLevel(state.tech.getLevel(faction, gameData));

            // Starts at the unbuffed data hull, since no ship is attached yet.
            hull = ((TurretData)gameData).hull;
            setCost(gameData.tradeCost);
                                
            // The damage log's XP value comes from the entry for the turret's port size.
            damageLog = new DamageLog(this, PortSizeData.getFromEnum(getGameData<TurretData>().portSize).xpValue, state, true);                    
            // The cache is purged after every add, remove and faction change.
            cache.list.Add(this);
            cache.purge();
        }
        public float getMaxHull()
        {
            // The buffs add before they multiply: with a data hull of 100, a veterancy hullBuff of
            // 1.2 and a module buff of 0.3, the result is 100 × 1.5 = 150. With no ship, the data
            // hull is returned.
            decimal hull = (decimal)((TurretData)(gameData)).hull;
            ShipStock ship = getAttachedShip();
            if (ship != null)
            {
                hull *= ship.veterancyData.effect.hullBuff + (decimal)ship.GetSystems().getHullBuffFromModules();

            }
            return (float)(float)hull;
        }
        
        public float getHull() => hull;

        public bool isHullRepaired()
        {
            return getHull() >= getMaxHull();
        }
        public void setHull(float newHull)
        {
            hull = newHull;
            // Clamped to the maximum first and the minimum last, so the minimum wins if the
            // maximum has fallen below it. With max 150 and min 20, setHull(200) gives 150 and
            // setHull(-5) gives 20.
            if (hull > getMaxHull())
            {
                hull = getMaxHull();
            }
            if (hull < minHull)
            {
                hull = minHull;
            }
        }
        public void setMinimumHull(float newHull)
        {
            minHull = newHull;
            // The minimum is capped only against the maximum at the time of the call.
            if (minHull > getMaxHull())
            {
                minHull = getMaxHull();
            }
        }
        public float getMinimumHull() => minHull;


        State state;
        public override GameObject addToScene(SceneAddMethod method = SceneAddMethod.AtPosition)
        {       
            // Ignores the method argument and spawns at the item's stored rotation and position.
            return spawn(this.rotation, this.position);            
        }
        private GameObject spawn(Quaternion jumpInRotation, Vector3 jumpInPos)
        {
            // The prefab is loaded from Resources by name, and the instance is both stored in
            // createdGameObject and returned.
            GameObject shipTurretGO = UnityEngine.Object.Instantiate(Resources.Load(this._prefabName), jumpInPos, jumpInRotation) as GameObject;
            createdGameObject = shipTurretGO;
            return shipTurretGO;
        }

        /// <summary>
        /// Each scale is the data factor times the faction's current tech level, read on every
        /// call. For example, a hullScale of 0.1 at level 3 gives 0.3.
        /// </summary>
        public float getScaledHullBuff() => getGameData<TurretData>().scaleTurret.hullScale * state.tech.getLevel(getFaction(), getGameData<TurretData>());
        public float getDamageScale() => getGameData<TurretData>().scaleTurret.damageScale * state.tech.getLevel(getFaction(), getGameData<TurretData>());
        public float getReloadTimeScale() => getGameData<TurretData>().scaleTurret.reloadTimeScale * state.tech.getLevel(getFaction(), getGameData<TurretData>());
        public float getRateOfFireScaleScale() => getGameData<TurretData>().scaleTurret.rateOfFireScale * state.tech.getLevel(getFaction(), getGameData<TurretData>());
        public float getTurnRateScale() => getGameData<TurretData>().scaleTurret.turnRateScale * state.tech.getLevel(getFaction(), getGameData<TurretData>());                       
        
        public override void setFaction(Faction newFaction)
        {
            base.setFaction(newFaction);            
            cache.purge();
        }
        // remove from global list of turret stock
        public override void erase()
        {
            // The static list keeps this turret until erase removes it.
            cache.list.Remove(this);
            cache.purge();
        }


        public DamageLog damageLog;

        

        public DamageLog getDamageLog()
        {
            return damageLog;
        }
    }
}
