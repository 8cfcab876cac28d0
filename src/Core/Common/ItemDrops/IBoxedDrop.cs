namespace JALNERO.Core.Common.ItemDrops
{
    /// <summary>
    /// open takes effect only once. getRarity describes the contents before opening, so popups can
    /// show it.
    /// </summary>
    internal interface IBoxedDrop
    {
        bool isOpened();

        /// <summary>
        /// 
        /// Actually does the creation of the drop for award grabbing. If already opened, call does nothing. 
        /// 
        /// Called by drop popups when the "Accept" buttons are pressed.
        /// 
        /// </summary>
        void open();

        /// <summary>
        /// 
        /// If the drop hasn't been opened yet, what's the rarity of the thing(s) inside? 
        /// </summary>
        /// <returns></returns>
        ItemDropFactory.Rarity getRarity();
    }
}
