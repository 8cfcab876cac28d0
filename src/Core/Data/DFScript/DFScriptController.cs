using System;
using System.Collections.Generic;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.Data.DFScript
{
    /// <summary>
    /// A node script: the commands, objectives, triggers and item groups of a mission or a
    /// campaign (MissionData, CampaignData). Nodes are wired by Outputs that name a target node by
    /// refName and one of its inputs ("execute" on commands, "activate" or "deactivate" on
    /// conditions). Command and condition classes are found by reflection from the pools the
    /// subclass names: a pool is a format string whose {0} takes the class name.
    /// </summary>
    public class DFScriptController : GameData
    {
        public enum PortType
        {
            Bool,
        }

        /// <summary>
        /// One input of a node; it carries no data, the port's name is the field's name.
        /// </summary>
        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class Input : GameData
        {
        }

        /// <summary>
        /// A wire from a node to an input of another node, both named by refName.
        /// </summary>
        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class Output : GameData
        {
            public string targetRefName = "";
            public string targetInputName = "";
        }

        /// <summary>
        /// One command node. command is the command class name (looked up through the command
        /// pool); parameterData holds its parameters as strings keyed by the class's
        /// [MapsToParameter] field names. delay is seconds in missions and turns in campaigns;
        /// afterExecute is dispatched once the command has run.
        /// </summary>
        [JSONOutputSkip(new string[] { "prefabName", "tradeCost" })]
        public class CommandData : DFScriptItemBase
        {
            public string command = "";
            public float delay = 0;
            public ParameterData parameterData = new ParameterData();

            [ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)]
            public List<Output> afterExecute = new List<Output>();
        }

        /// <summary>
        /// One condition node. conditionType plus "Condition" is the condition class name (looked
        /// up through the conditions pool); itemGroups names the item groups it watches by refName.
        /// </summary>
        [JSONOutputSkip(new string[] { "prefabName", "tradeCost" })]
        [ExposeInEditor(new string[] { "displayName" })]
        public class ConditionData : DFScriptItemBase
        {
            public string conditionType = "";
            public bool activeAtStart = false;
            public List<string> itemGroups = new List<string>();
            public ParameterData parameterData = new ParameterData();

            [ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)]
            public List<Output> onActivate = new List<Output>();
            [ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)]
            public List<Output> onDeactivate = new List<Output>();
            [ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)]
            public List<Output> onComplete = new List<Output>();
            [ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)]
            public List<Output> onFail = new List<Output>();

            /// <summary>
            /// A fresh list of every output, in the order activate, deactivate, complete, fail, so
            /// changing it never touches the condition's own lists.
            /// </summary>
            public List<Output> GetOutputs()
            {
                var res = new List<Output>();
                res.AddRange(onActivate);
                res.AddRange(onDeactivate);
                res.AddRange(onComplete);
                res.AddRange(onFail);
                return res;
            }
        }

        [JSONOutputSkip(new string[] { "prefabName", "tradeCost" })]
        [ExposeInEditor(new string[] { "displayName" })]
        public class ObjectiveData : ConditionData
        {
        }

        /// <summary>
        /// persistant is passed on when the trigger completes or fails.
        /// </summary>
        [JSONOutputSkip(new string[] { "prefabName", "tradeCost" })]
        [ExposeInEditor(new string[] { "displayName" })]
        public class TriggerData : ConditionData
        {
            public bool persistant = true;
        }

        public List<CommandData> commands = new List<CommandData>();
        public List<ObjectiveData> objectives = new List<ObjectiveData>();
        public List<TriggerData> triggers = new List<TriggerData>();
        public List<ItemGroupData> itemGroups = new List<ItemGroupData>();

        // The package this script was loaded from; not part of the file format.
        private CampaignPackage campaignPackage;

        public virtual string getCommandPoolNamespace()
        {
            return "";
        }

        public virtual string getConditionsPoolNamespace()
        {
            return "";
        }

        /// <summary>
        /// Format string with {0} for the command class name, giving an assembly-qualified type
        /// name for Type.GetType.
        /// </summary>
        public virtual string getCommandPool()
        {
            return getCommandPoolNamespace() + ".{0}, DFCore";
        }

        /// <summary>
        /// Format string with {0} for the condition class name (conditionType + "Condition").
        /// </summary>
        public virtual string getConditionsPool()
        {
            return getConditionsPoolNamespace() + ".{0}, DFCore";
        }

        /// <summary>
        /// The type name of a command class, for Type.GetType.
        /// </summary>
        public string getFullyQualifiedCommandName(string command)
        {
            return string.Format(getCommandPool(), command);
        }

        /// <summary>
        /// True when the command's class carries the attribute (inherited ones count); false for
        /// an unknown command.
        /// </summary>
        public bool commandHasAttribute<TAttr>(string command) where TAttr : Attribute
        {
            Type commandType = Type.GetType(getFullyQualifiedCommandName(command));
            if (commandType == null)
            {
                return false;
            }
            return commandType.GetCustomAttributes(typeof(TAttr), true).Length > 0;
        }

        /// <summary>
        /// The first command with that refName, or null.
        /// </summary>
        public CommandData GetCommand(string refName)
        {
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i].refName == refName)
                {
                    return commands[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The first item group with that refName, or null.
        /// </summary>
        public ItemGroupData GetItemGroupData(string refName)
        {
            for (int i = 0; i < itemGroups.Count; i++)
            {
                if (itemGroups[i].refName == refName)
                {
                    return itemGroups[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The node with that refName, looked up in commands, then objectives, then triggers; null
        /// when none has it. Subclasses add their own node kinds.
        /// </summary>
        public virtual DFScriptItemBase GetNode(string refName)
        {
            DFScriptItemBase node = GetCommand(refName);
            if (node != null)
            {
                return node;
            }
            for (int i = 0; i < objectives.Count; i++)
            {
                if (objectives[i].refName == refName)
                {
                    return objectives[i];
                }
            }
            for (int i = 0; i < triggers.Count; i++)
            {
                if (triggers[i].refName == refName)
                {
                    return triggers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A fresh list of every condition: the objectives, then the triggers.
        /// </summary>
        public List<ConditionData> getAllConditions()
        {
            List<ConditionData> result = new List<ConditionData>();
            result.AddRange(objectives);
            result.AddRange(triggers);
            return result;
        }

        /// <summary>
        /// A fresh list of the commands.
        /// </summary>
        public List<CommandData> getAllCommands()
        {
            return new List<CommandData>(commands);
        }

        public virtual void setCampaignPackage(CampaignPackage cp)
        {
            this.campaignPackage = cp;
        }

        public CampaignPackage getCampaignPackage()
        {
            return this.campaignPackage;
        }
    }
}
