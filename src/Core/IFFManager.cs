using System.Collections.Generic;

using UnityEngine;

using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship;

namespace JALNERO.Core
{
    /// <summary>
    /// This class stores usefull information about factions and their relations
    /// </summary>
    public class IFFManager
    {
        /// <summary>
        /// Shared across the whole game. Each faction maps to the units registered for it, with no
        /// duplicate check, so registering a unit twice lists it twice.
        /// </summary>
        public static Dictionary<Faction, List<OperationsControl>> opsFactions = new Dictionary<Faction, List<OperationsControl>>();

        private static FactionData factionData = null;

        /// <summary>
        /// Provide faction data and reset registrations
        /// </summary>
        /// <param name="newFactionData"></param>
        public static void init(FactionData newFactionData)
        {
            // Clears every registration, so units registered before this call must register again.
            opsFactions.Clear();
            factionData = newFactionData;
        }

        /// <summary>
        /// Register ops control with faction
        /// </summary>
        /// <param name="ops">Ops control need to register</param>
        /// <param name="faction">Faction for registration</param>
        public static void register(OperationsControl ops, Faction faction)
        {
            // A null faction is silently ignored. The unit stays unregistered and never shows up
            // in any query.
            if (faction != null)
            {
                if (!opsFactions.ContainsKey(faction))
                {
                    opsFactions.Add(faction, new List<OperationsControl>());
                }
                opsFactions[faction].Add(ops);
            }            
        }

        /// <summary>
        /// Deregister ops control from faction
        /// </summary>
        /// <param name="ops">Ops control need to deregister</param>
        /// <param name="faction">To which faction must be deregistered</param>
        public static void deRegister(OperationsControl ops, Faction faction)
        {
            if (faction != null && opsFactions.ContainsKey(faction))
            {
                // Removes only the first matching entry. The list stays even when it becomes
                // empty.
                opsFactions[faction].Remove(ops);
            }
        }

        /// <summary>
        /// Remove all null entities from relations
        /// </summary>
        public static void update()
        {
            foreach (var pair in opsFactions)
            {
                // In Unity, a destroyed component compares equal to null, so this drops units
                // destroyed since registration. Lists are emptied but their faction keys stay.
                pair.Value.RemoveAll(item => item == null);
            }
        }

        /// <summary>
        /// Get list of all ops control what placed in enemy faction
        /// </summary>
        /// <param name="faction">Linking faction</param>
        /// <returns>List of all ops control what placed in enemy faction</returns>
        public static IList<OperationsControl> getEnemyFactionOps(Faction faction)
        {
            // Always a new list, so callers can change it without touching the registrations.
            List<OperationsControl> enemies = new List<OperationsControl>();
            if (opsFactions.Count > 0 && faction != null)
            {
                // Needs init to have run first. It only calls factionData once the map is
                // non-empty, so asking before any registration never touches it.
                List<Faction> enemiesFactions = factionData.getEnemies(faction);
                for (int i = 0; i < enemiesFactions.Count; i++)
                {
                    if (opsFactions.ContainsKey(enemiesFactions[i]))
                    {
                        if (opsFactions[enemiesFactions[i]].Count > 0)
                        {
                            enemies.AddRange(opsFactions[enemiesFactions[i]]);
                        }
                    }
                }
            }
            return enemies;
        }

        /// <summary>
        /// Get list of all ops control what placed in given faction
        /// </summary>
        /// <param name="faction">Linking faction</param>
        /// <param name="includeAllies">If this true our return also ops control from allies faction</param>
        /// <returns>List of all ops control what placed in given faction</returns>
        public static IList<OperationsControl> getFactionOps(Faction faction, bool includeAllies = false)
        {
            List<OperationsControl> controls = new List<OperationsControl>();

            // Copy all ops from allies faction
            if (includeAllies)
            {
                foreach (var pair in opsFactions)
                {
                    // Allies are found by testing every registered faction against the given one's
                    // ally ids, so only factions with at least one registration can contribute.
                    if (faction.hasAlly(pair.Key.factionId))
                    {
                        if (opsFactions.ContainsKey(pair.Key))
                        {
                            controls.AddRange(pair.Value);
                        }
                    }
                }
            }

            // Copy all ops from given faction too
            if (opsFactions.ContainsKey(faction))
            {
                controls.AddRange(opsFactions[faction]);
            }

            return controls;
        }
    }
}
