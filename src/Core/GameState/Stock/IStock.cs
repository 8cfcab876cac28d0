using JALNERO.Core.Data;
using UnityEngine;

namespace JALNERO.Core.GameState.Stock
{
    public interface IStock<T>
    {
        /// <summary>
        /// U is constrained to GameDataGlobal, so only global data types can be requested.
        /// </summary>
        U getGameData<U>()
            where U : GameDataGlobal;

        string getPrefabName();

        /// <summary>
        /// 
        /// Sets the position of the game object linked to this stock item
        /// 
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        void setPosition(Vector3 pos, Quaternion rot);

        Faction getFaction();

        /// <summary>
        /// 
        /// Sets the faction of this stock item & its associated game object (if it exists). 
        /// This also sets the faction for all submodels & subsystems & turrets.
        /// </summary>
        /// <param name="faction"></param>
        void setFaction(Faction faction);

        /// <summary>
        /// Returns the GameObject placed in the scene; the SceneAddMethod decides how it arrives.
        /// </summary>
        GameObject addToScene(SceneAddMethod method);

        /// <summary>
        /// 
        /// Removes the object from the scene (from the battlefield to hyperspace or destroyed).
        /// 
        /// </summary>
        void removeFromScene(SceneRemoveMethod method);

        /// <summary>
        /// 
        /// destroys this stock item, removing it from its containers
        /// 
        /// </summary>
        void destroy();

        bool isDestroyed();

        bool isDemoItem();

        /// <summary>
        /// Upgrade level and cost are plain integer setters, and nothing here bounds them.
        /// </summary>
        void setUpgradeLevel(int level);

        int getUpgradeLevel();

        void setCost(int cost);

        int getCost();
    }
}
