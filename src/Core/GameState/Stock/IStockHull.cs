using JALNERO.Core.GameState.Stock.Item.Ship;

namespace JALNERO.Core.GameState.Stock
{
    /// <summary>
    /// destroy here has the same signature as the one in IStock, so a single public method
    /// satisfies both.
    /// </summary>
    public interface IStockHull
    {
        float getHull();

        void setHull(float newHull);

        float getMaxHull();

        bool isHullRepaired();

        /// <summary>
        /// 
        /// this ship was destroyed
        /// 
        /// sets the number of its attachments so that they won't respawn at the market
        /// 
        /// </summary>
        void destroy();

        DamageLog getDamageLog();
    }
}
