/*
 * Adds loot attributes (a rarity plus loot and unlock flags) to global game data, and offers
 * static queries over a type's registry. Each query reads the public static field named list on T
 * by reflection. So T must declare a Dictionary<string, T> there whose values are
 * GameDataLootable; a missing field or a mismatched type fails at the field access or the cast.
 */
namespace JALNERO.Core.Data
{
    using JALNERO.Core.Common.ItemDrops;
    using System.Collections.Generic;
    using UnityEngine;

    public class GameDataLootable : GameDataGlobal
    {
        public ItemDropFactory.Rarity rarity;
        public bool canBeLoot = false;
        public bool canBeUnlocked = false;

        /// <summary>
        /// Picks uniformly among entries of the given rarity that can be loot and are not in
        /// exclude. Random.Range with ints excludes the upper bound, so the index drawn lies in
        /// 0..Count-1. With no candidate it logs the rarity and returns default(T), which is null
        /// for class types.
        /// </summary>
        public static T getRandomWithRarity<T>(ItemDropFactory.Rarity rarity, List<GameDataLootable> exclude = null)
        {
            Dictionary<string, T> list = (Dictionary<string, T>)typeof(T).GetField("list").GetValue(null);
            if (exclude == null)
            {
                exclude = new List<GameDataLootable>();
            }
            List<T> sublist = new List<T>();
            foreach (KeyValuePair<string, T> item in list)
            {
                GameDataLootable itemAsData = item.Value as GameDataLootable;
                if (itemAsData.rarity == rarity && itemAsData.canBeLoot && !exclude.Contains(itemAsData))
                {
                    sublist.Add(item.Value);
                }

            }
            if (sublist.Count > 0)
            {
                return sublist[UnityEngine.Random.Range(0, sublist.Count)];
            }
            else
            {
                Debug.Log("None found " + rarity.ToString());
            }
            return default(T);

        }

        /// <summary>
        /// Counts entries of one rarity that can be loot, with no random choice and no exclusions.
        /// </summary>
        public static int lootCountForRarity<T>(ItemDropFactory.Rarity rarity)
        {
            Dictionary<string, T> list = (Dictionary<string, T>)typeof(T).GetField("list").GetValue(null);
            int toReturn = 0;
            foreach (KeyValuePair<string, T> item in list)
            {
                GameDataLootable itemAsData = item.Value as GameDataLootable;
                if (itemAsData.rarity == rarity && itemAsData.canBeLoot)
                {
                    toReturn++;
                }

            }
            return toReturn;

        }

        /// <summary>
        /// Counts every entry that can be loot, whatever its rarity.
        /// </summary>
        public static int lootCount<T>()
        {
            Dictionary<string, T> list = (Dictionary<string, T>)typeof(T).GetField("list").GetValue(null);
            int toReturn = 0;
            foreach (KeyValuePair<string, T> item in list)
            {
                GameDataLootable itemAsData = item.Value as GameDataLootable;
                if (itemAsData.canBeLoot)
                {
                    toReturn++;
                }

            }
            return toReturn;

        }
    }
}
