/*
 * Stores search results under string keys next to a separate public list. save adds or replaces an
 * entry, fetch returns the stored list or null when the key is absent, and init empties both the
 * entries and the list.
 */
using System.Collections.Generic;

namespace JALNERO.Core.GameState.Stock
{
    public class Cache<T>
    {
        /// <summary>
        /// Keeps the IList references exactly as the caller passed them to save, so later changes
        /// to a saved list show up in fetch results.
        /// </summary>
        private Dictionary<string, IList<T>> cachedSearches = new Dictionary<string, IList<T>>();
        public List<T> list = new List<T>();

        public Cache()
        {
            this.cachedSearches = new Dictionary<string, IList<T>>();
        }

        public bool isCached(string cacheKey)
        {
            return this.cachedSearches.ContainsKey(cacheKey);
        }

        public IList<T> fetch(string cacheKey)
        {
            if (this.cachedSearches.ContainsKey(cacheKey))
            {
                return this.cachedSearches[cacheKey];
            }
            return null;
        }

        public void init()
        {
            this.purge();
            this.list.Clear();
        }

        public void purge()
        {
            this.cachedSearches.Clear();
        }

        public void save(string cacheKey, IList<T> data)
        {
            if (this.cachedSearches.ContainsKey(cacheKey) == false)
            {
                this.cachedSearches.Add(cacheKey, data);
                return;
            }
            this.cachedSearches[cacheKey] = data;
        }
    }
}
