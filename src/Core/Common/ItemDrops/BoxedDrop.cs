using JALNERO.Core.Common.DropAwards;

namespace JALNERO.Core.Common.ItemDrops
{
    /// <summary>
    /// A loot box of known rarity whose contents are decided when it is opened: open rolls an award
    /// of that rarity (of a type the campaign allows) and applies it. Before opening getAward is
    /// null.
    /// </summary>
    public class BoxedDrop : IDrop, IBoxedDrop
    {
        private ItemDropFactory.Rarity rarity;
        private IAward award;
        private bool opened = false;

        public BoxedDrop(ItemDropFactory.Rarity rarity)
        {
            this.rarity = rarity;
        }

        public IAward getAward()
        {
            return award;
        }

        public bool isOpened()
        {
            return opened;
        }

        public void open()
        {
            if (opened)
            {
                return;
            }
            opened = true;

            award = Service<AwardFactory>.GetInstance().create(rarity, AwardFactory.AwardType.Random);
            if (award != null)
            {
                award.applyAward();
            }
        }

        public ItemDropFactory.Rarity getRarity()
        {
            return rarity;
        }
    }
}
