using UnityEngine;
using JALNERO.Core.Common.DropAwards;

namespace JALNERO.Core.Common.ItemDrops
{

	/// <summary>
	/// This drop contains unboxed drop - so it should have a sprite already.
	/// 
	/// </summary>
	public class UnboxedDrop : IDrop
	{

		private ItemDropFactory.Rarity rarity;
		private IAward award;
		
		/// <summary>
		/// Rolls a random lootable type at the current rarity field value and applies the award at
		/// once, so building a drop grants its contents.
		/// </summary>
		public UnboxedDrop()
		{
			
			award = Service<AwardFactory>.GetInstance().create(rarity ,Service<AwardFactory>.GetInstance().getRandomLootableType());
			award.applyAward();
		}

		/// <summary>
		/// The given award is applied immediately; each UnboxedDrop built from the same award
		/// applies it again.
		/// </summary>
		public UnboxedDrop(IAward newAward)
		{
			award = newAward;			
			award.applyAward();
		}

		public IAward getAward()
		{
			return award;
		}
	}
}
