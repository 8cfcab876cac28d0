/*
 * Extension helpers for List<T>: TextList turns a list into one comma-separated log line, naming
 * each item through itemText, and DoShuffle reorders a list in place with UnityEngine.Random. Both
 * leave a null list alone, and TextList returns an empty string for it.
 */
using System.Collections.Generic;
using System.Text;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;

namespace JALNERO.Core
{
    public static class ListExtensions
    {
        /// <summary>
        /// The items as one line of log text, comma-separated: star systems by name, data objects by
        /// display name (or prefabName), anything else by ToString.
        /// </summary>
        public static string TextList<T>(this List<T> list)
        {
            if (list == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    // The separator goes before every item but the first, so three items give "a,
                    // b, c" with no trailing comma.
                    sb.Append(", ");
                }
                sb.Append(itemText(list[i]));
            }
            return sb.ToString();
        }

        private static string itemText(object item)
        {
            if (item == null)
            {
                return "null";
            }
            StarSystem system = item as StarSystem;
            if (system != null)
            {
                // An empty system name falls back to refName.
                return string.IsNullOrEmpty(system.name) ? system.refName : system.name;
            }
            GameData data = item as GameData;
            if (data != null)
            {
                return string.IsNullOrEmpty(data.displayName) ? data.prefabName : data.displayName;
            }
            return item.ToString();
        }

        /// <summary>Shuffles the list in place (Fisher–Yates, UnityEngine.Random).</summary>
        public static void DoShuffle<T>(this List<T> list)
        {
            if (list == null)
            {
                return;
            }
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The int form of Range excludes its upper bound, so j runs from 0 to i and an
                // item may keep its place; lists of 0 or 1 items are left unchanged.
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
