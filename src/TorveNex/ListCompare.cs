/*
 * Tests whether two sequences hold the same elements with the same multiplicities, ignoring order,
 * by counting occurrences in the first and subtracting those in the second.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorveNex
{
    public class ListCompare
    {
        public static bool ScrambledEquals<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var cnt = new Dictionary<T, int>();
            foreach (T s in list1)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }
            foreach (T s in list2)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    // An element absent from the first sequence fails at once; surplus in the
                    // second drives a count negative, which the final check rejects. Example:
                    // [a,a,b] vs [a,b,b] ends with a=1, b=-1, so false.
                    return false;
                }
            }
            return cnt.Values.All(c => c == 0);
        }
    }
}
