/*
 * Loads and caches UI sprites from Resources by category: weight class icons, tactical weight
 * class icons and their per-ship overrides, job, stat and rank icons, a fleet-command message
 * icon, and editor node icons. Each getter fills its cache on the first call made while the cache
 * is empty, then answers from the cache. Enum-based caches hold one entry per enum value and are
 * read with the indexer. Name-based lookups return null when the sprite is absent.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core
{
    public class IconService : Service<IconService>
    {
        private Dictionary<WeightClass, Sprite> weightClassIcons = new Dictionary<WeightClass, Sprite>();
        private Dictionary<WeightClass, Sprite> tacticalWeightClassIcons = new Dictionary<WeightClass, Sprite>();
        private Dictionary<string, Sprite> tacticalWeightClassOverrideIcons = new Dictionary<string, Sprite>();
        private Dictionary<Job, Sprite> jobIcons = new Dictionary<Job, Sprite>();
        private Dictionary<string, Sprite> statIcons = new Dictionary<string, Sprite>();
        private Dictionary<int, Sprite> rankIcons = new Dictionary<int, Sprite>();
        private Dictionary<string, Sprite> editorNodeIcons = new Dictionary<string, Sprite>();
        
        public Sprite getWeightClassIcon(WeightClass weightClass)
        {
            // Every WeightClass value gets an entry even when Resources.Load finds no sprite and
            // stores null. The indexer therefore returns null for a missing asset rather than
            // throwing.
            if (weightClassIcons.Count == 0)
            {
                initWeightClassIcons();
            }

            return weightClassIcons[weightClass];
        }

        private void initWeightClassIcons()
        {
            foreach (WeightClass wc in Enum.GetValues(typeof(WeightClass)))
            {
                // The file name must equal the enum member's name; the member Frigate, for
                // example, loads UI/icons/weightClassIcons/Frigate.
                weightClassIcons.Add(wc, Resources.Load<Sprite>($"UI/icons/weightClassIcons/{wc.ToString()}"));
            }
        }

        public Sprite getTacticalWeightClassIcon(WeightClass weightClass)
        {
            if (tacticalWeightClassIcons.Count == 0)
            {
                initTacticalWeightClassIcons();
            }
            return tacticalWeightClassIcons[weightClass];
        }

        private void initTacticalWeightClassIcons()
        {
            foreach (WeightClass wc in Enum.GetValues(typeof(WeightClass)))
            {
                tacticalWeightClassIcons.Add(wc, Resources.Load<Sprite>($"UI/icons/tacticalWeightClassIcons/{wc.ToString()}"));
            }
        }

        // special circumstances a ship wants to define its own weight class icon down to its shipName
        public Sprite getTacticalWeightClassOverrideIcon(string overrideName)
        {
            // If the overrides folder holds no sprites, the cache stays empty and the folder is
            // loaded again on every call.
            if (tacticalWeightClassOverrideIcons.Count == 0)
            {
                initTacticalWeightClassOverrideIcons();
            }
            if (tacticalWeightClassOverrideIcons.ContainsKey(overrideName))
            {
                return tacticalWeightClassOverrideIcons[overrideName];
            }

            return null;
        }

        private void initTacticalWeightClassOverrideIcons()
        {
            Sprite[] sprites = Resources.LoadAll<Sprite>($"UI/icons/tacticalWeightClassIcons/overrides" );
            foreach ( Sprite sprite in sprites)
            {
                // Keys are sprite names, and two sprites with the same name make Add throw.
                tacticalWeightClassOverrideIcons.Add(sprite.name, sprite);
            }
        }


        public Sprite getJobIcon(Job j)
        {
            if (jobIcons.Count == 0)
            {
                initJobIcons();
            }
            return jobIcons[j];
        }

        private void initJobIcons()
        {
            foreach (Job j in Enum.GetValues(typeof(Job)))
            {
                jobIcons.Add(j, Resources.Load<Sprite>($"UI/icons/jobIcons/{j.ToString()}"));
            }
        }

        private Sprite fleetCommandMessageIcon;

        private void initMessageIcons()
        {
            fleetCommandMessageIcon = Resources.Load<Sprite>($"UI/icons/messageIcons/fleetCommand");
        }

        public Sprite getFleetCommandMessageIcon()
        {
            // A null field triggers a load. If the asset is missing, the load repeats on each call
            // and null is returned.
            if (fleetCommandMessageIcon == null)
            {
                initMessageIcons();
            }

            return fleetCommandMessageIcon;
        }

        public Sprite getStatIcon(string name)
        {
            if (statIcons.Count == 0)
            {
                initStatIcons();
            }

            // Unknown stat names return null rather than throwing.
            if (statIcons.TryGetValue(name, out var statFound))
            {
                return statFound;
            }

            return null;
        }

        private void initStatIcons()
        {
            Sprite[] sprites = Resources.LoadAll<Sprite>($"UI/icons/statIcons");
            foreach (Sprite sprite in sprites)
            {
                statIcons.Add(sprite.name, sprite);
            }
        }

        public Sprite getRankIcon(int rankIndex)
        {
            if (rankIcons.Count == 0)
            {
                initRankIcons();
            }
            return rankIcons[rankIndex];
        }

        private void initRankIcons()
        {
            // Exactly ranks 0 to 10 are loaded. An index outside that range makes the indexer in
            // getRankIcon throw KeyNotFoundException.
            for (int i = 0; i < 11; i++)
            {
                rankIcons.Add(i, Resources.Load<Sprite>($"UI/icons/rankIcons/rank{i.ToString()}"));
            }
        }

        public Sprite getEditorNodeIcon(JALNERO.Core.Data.DFScript.DFScriptController.CommandData command, JALNERO.Core.Data.DFScript.DFScriptController context)
        {
            if (editorNodeIcons.Count == 0)
            {
                initEditorNodeIcons();
            }
            // The key combines the context's runtime type name with the command. A context of type
            // MissionData with command X, for example, gives MissionData/nodes/Commands/X. Only
            // MissionData and CampaignData prefixes are loaded, so other context types return
            // null.
            if (editorNodeIcons.TryGetValue($"{context.GetType().Name}/nodes/Commands/{command.command}", out var value))
            {
                return value;
            }
            return null;
        }

        public Sprite getEditorNodeIcon(JALNERO.Core.Data.DFScript.DFScriptController.ConditionData condition, JALNERO.Core.Data.DFScript.DFScriptController context)
        {
            if (editorNodeIcons.Count == 0)
            {
                initEditorNodeIcons();
            }
            if (editorNodeIcons.TryGetValue($"{context.GetType().Name}/nodes/Conditions/{condition.conditionType}", out var value))
            {
                return value;
            }
            return null;
        }

        public Sprite getEditorNodeIcon(JALNERO.Core.Data.MissionData.MissionTimerData timer)
        {
            if (editorNodeIcons.Count == 0)
            {
                initEditorNodeIcons();
            }
            // Timers are keyed by the timer object's runtime type name, and only under the
            // MissionData prefix.
            if (editorNodeIcons.TryGetValue($"MissionData/nodes/Timers/{timer.GetType().Name}", out var value))
            {
                return value;
            }
            return null;
        }

        private void initEditorNodeIcons()
        {
            // Loads five folders into one dictionary and prefixes each sprite name with its editor
            // and node kind. Equal sprite names in different folders therefore stay distinct,
            // while a repeated name within one folder makes Add throw.
            Sprite[] nodeSprites = Resources.LoadAll<Sprite>($"UI/editors/MissionData/nodes/Commands");
            foreach (Sprite sprite in nodeSprites)
            {
                editorNodeIcons.Add($"MissionData/nodes/Commands/{sprite.name}", sprite);
            }
            nodeSprites = Resources.LoadAll<Sprite>($"UI/editors/MissionData/nodes/Conditions");
            foreach (Sprite sprite in nodeSprites)
            {
                editorNodeIcons.Add($"MissionData/nodes/Conditions/{sprite.name}", sprite);
            }
            nodeSprites = Resources.LoadAll<Sprite>($"UI/editors/MissionData/nodes/Timers");
            foreach (Sprite sprite in nodeSprites)
            {
                editorNodeIcons.Add($"MissionData/nodes/Timers/{sprite.name}", sprite);
            }
            nodeSprites = Resources.LoadAll<Sprite>($"UI/editors/CampaignData/nodes/Commands");
            foreach (Sprite sprite in nodeSprites)
            {
                editorNodeIcons.Add($"CampaignData/nodes/Commands/{sprite.name}", sprite);
            }
            nodeSprites = Resources.LoadAll<Sprite>($"UI/editors/CampaignData/nodes/Conditions");
            foreach (Sprite sprite in nodeSprites)
            {
                editorNodeIcons.Add($"CampaignData/nodes/Conditions/{sprite.name}", sprite);
            }
        }
    }
}
