namespace Assets.Script.Fleet.Game.Common.ItemDrops.DropClasses
{
    internal interface IDropClass
    {
        /// <summary>
        /// 
        /// 
        /// When called on a 'BoxedDrop', this creates the loot and marks the result as 'opened', subsequent calls have no effect 
        /// 
        /// </summary>
        void apply();

        /// <summary>
        /// Reports whether apply has run. For a BoxedDrop, any later apply call has no effect.
        /// </summary>
        bool isApplied();
    }
}
