namespace JALNERO.Core.Data
{
    /// <summary>
    /// Base of the global data registries (ships, turrets, modules, weapons, …). Each registry class
    /// keeps its loaded objects in its own static "list", a Dictionary keyed by prefabName.
    /// </summary>
    public class GameDataGlobal : GameData
    {
        /// <summary>
        /// The object of T's registry with that prefabName; null when absent (or before T's init()).
        /// </summary>
        public static T find<T>(string prefabName) where T : GameDataGlobal
        {
            return FindInRegistry(typeof(T), prefabName) as T;
        }

        /// <summary>
        /// The loaded tech item (ship, turret or module) with that prefabName; null when absent.
        /// </summary>
        public static GameDataGlobal findTech(string prefabName)
        {
            IGameDataTechUnlock tech;
            if (prefabName != null && globalTechList.TryGetValue(prefabName, out tech))
            {
                return tech as GameDataGlobal;
            }
            return null;
        }
    }
}
