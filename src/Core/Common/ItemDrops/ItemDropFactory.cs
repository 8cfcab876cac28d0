/*
 * Builds drops by type: a LootBox gives a BoxedDrop of the given rarity, while Reward returns
 * null.
 */
namespace JALNERO.Core.Common.ItemDrops
{
	public class ItemDropFactory
	{
		public enum Rarity
		{
			Common,
			Uncommon,
			Rare
		}
		public enum Type{
			LootBox,
			Reward
		}


		public static IDrop create(ItemDropFactory.Type type ,ItemDropFactory.Rarity rarity)
		{
			if (type == Type.LootBox)
			{
				return new BoxedDrop(rarity);
			}

			return null;
		}
		
	}

}
