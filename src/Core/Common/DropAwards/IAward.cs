using UnityEngine;

namespace JALNERO.Core.Common.DropAwards
{
    /// <summary>
    /// The icon, name and description describe the award itself. The bool queries track application
    /// and substitution separately.
    /// </summary>
    public interface IAward
    {
        /// <summary>
        /// 
        /// Apply the award to the GameProfile, if it's new. 
        /// 
        /// </summary>
        void applyAward();

        bool isApplied();

        /// <summary>
        /// 
        /// Gets a "presentation" of the award. 
        /// - for ships, this is typically an image of a ship
        /// - for ship skins, an image that shows the ship in that skin
        /// </summary>
        /// <returns></returns>
        Sprite getIcon();

        /// <summary>
        /// 
        /// Gets the name of the award as it should be displayed to the player. 
        /// </summary>
        /// <returns></returns>
        string getName();

        /// <summary>
        /// 
        /// Gets the description of the award as it should be displayed to the player. 
        /// </summary>
        /// <returns></returns>
        string getDescription();
        
        /// <summary>
        /// 
        /// If an award is awarded if it is not yet known to the player, and the player already knows this award, it's not awarded. 
        /// Usually, it will then award a higher level of the item, or an item of equal value. 
        /// 
        /// This call gets whether this award is true, or has been substituted by an alternative. 
        /// </summary>
        /// <returns></returns>
        bool isFulfilled();

        /// <summary>
        /// Reports whether the award was new to the player. Per isFulfilled, a known award gets
        /// substituted rather than granted.
        /// </summary>
        bool wasNew();
    }
}
