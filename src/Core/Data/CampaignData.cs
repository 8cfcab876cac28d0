/*
 * Holds the editable settings of one campaign and acts as its script controller, pointing command
 * and condition lookups at the campaign namespaces. Values such as start location, starting fleet
 * and tech, map size, command points, threat and loot flags are plain public fields. Every
 * translation key derives from one base key made of the runtime type name and campaignId.
 * getExtraTranslatableFields walks the campaign's commands and objectives by reflection and lists
 * each localizable text they carry under those keys.
 */
using JALNERO.Core.Data.GameState;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.GameState;
using JALNERO.Core.Data.DFScript;
using Defective.JSON;
using System.Collections.Generic;
using System;
using JALNERO.Core.Data;
using JALNERO.Sys;
using JALNERO.Core.Database.Localization;
using System.Reflection;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.Data
{
    [JSONOutputSkip(new string[]{"tradeCost"})]
    public class CampaignData : DFScriptController, IHasLocalizationInterface
    {
        public static Dictionary<string, CampaignData> list = new Dictionary<string, CampaignData>();
        public static Dictionary<string, CampaignData> packagedCampaigns = new Dictionary<string, CampaignData>();
        public static Dictionary<string, CampaignData> customCampaigns = new Dictionary<string, CampaignData>();
        
        public string campaignId = "";
        public int modIoId = -1;
        [LocalizedTextField]
        public string campaignDescription = "";
        public string campaignAuthorName = "";
        public string campaignAuthorEmail = "";
        public int hubCount = 10;
        public GameOptions.StartLocation startLocation = GameOptions.StartLocation.StarmapDefined;
        public string startLocationSystem = "";
        public List<ShipPresetData> startingFleet = new List<ShipPresetData>();
        public List<StateData.TechFactionData> startingTech = new List<StateData.TechFactionData>();
        public string startingFleetArrivedFrom = "";
		public int enemyStartingValue = 160000; 
		public int playerStartingValue = 5000;
		public int mapSizeX = 900;
		public int mapSizeY = 700;
		public int commandPointTickRate = 10;
		public int commandPointStartAmount = 4;
		public int commandPointMaximum = 12;
        public bool threatMeter = true;
        public int maxThreat = 10;
        public bool claimStation = true;
        public bool isSelectable = true;
        public List<ItemGroupData> campaignItemGroups = new List<ItemGroupData>();
        public string starmap;
		public bool threatMeterHidden;
		public bool startInTacticalMode;
        public bool startWithDefaultFleet;
        public bool populateEnemies;
        public bool populateRandomMissions;
        public bool populateLocationEffects;
        public bool hideInBuilds;
        public bool lootDropHulls;
        public bool lootDropTurrets;
        public bool lootDropModules;
        public bool lootDropResources;
		public float stationCoverage;
        private bool runningFromEditor;

        // Used to search for main.campaign when discovering campaign folders; the package loader
        // spells out main.campaign itself, so the two must agree.
        public static string extension = "campaign";
        
        public override string getCommandPoolNamespace()
        {
            return "JALNERO.Core.DFScript.Campaigns.Commands";
        }

        public override string getConditionsPoolNamespace()
        {
            return "JALNERO.Core.DFScript.Campaigns.Conditions";
        }

        // Format string with a {0} slot for a command class name followed by the assembly name
        // DFCore; filling the slot yields an assembly-qualified type name.
        public override string getCommandPool()
        {
            return getCommandPoolNamespace() + ".{0}, DFCore";
        }

        public override string getConditionsPool()
        {
            return getConditionsPoolNamespace() + ".{0}, DFCore";
        }

        // Stores whether the campaign runs from the editor; this class only keeps the value.
        public void setRunningFromEditor(bool value)
        {
            this.runningFromEditor = value;
        }

        public bool getRunningFromEditor()
        {
            return runningFromEditor;
        }
        
        // Trigger holding the commands run when a campaign starts.
        public class CampaignStartTriggerData : GameData
        {
            public List<CommandData> onStart = new List<CommandData>();
        }

        // Trigger tying a mission, named by prefab name, to commands run when that mission
        // completes.
        public class PostMissionTriggerData : GameData
        {
            public string missionPrefabName = "";
            public List<CommandData> onComplete = new List<CommandData>();
        }

        // Per-instance cache from field name to its full translation key.
        private Dictionary<string, string> keyNameCache = new Dictionary<string, string>();
        // Builds the base key, then "/" and the field name. E.g. campaignId "campaign/skirmish"
        // and field "campaignDescription" give
        // "CampaignData:campaign/skirmish/campaignDescription". Each key is built once and reused,
        // so a campaignId change after the first lookup does not reach keys already cached.
        public override string getTranslationKey(string fieldName)
        {
            if (!keyNameCache.ContainsKey(fieldName)) {
                keyNameCache.Add(fieldName, getBaseTranslationKey() + "/" + fieldName);
            }
            return keyNameCache[fieldName];
        }

        public string getBaseTranslationKey()
        {
            // GetType().Name gives the runtime type, so a subclass gets its own prefix.
            return this.GetType().Name + ":" + campaignId;
        }

        public virtual List<Localization.LocalizedTextField> getExtraTranslatableFields()
        {
            List<Localization.LocalizedTextField> returnList = new List<Localization.LocalizedTextField>();

            // Commands

            for (int i = 0; i < commands.Count; i++) {
                // Each command's class is resolved by name and all its public members are scanned.
                // Only members carrying both MapsToParameter and LocalizedTextField, and whose
                // stored parameter value is non-null, become entries.
                MemberInfo[] members = Type.GetType(this.getFullyQualifiedCommandName(commands[i].command)).GetMembers();
                for (int j = 0; j < members.Length; j++) {
                    object[] attributes = members[j].GetCustomAttributes(true);
                    LocalizedTextFieldAttribute ltfa = null;
                    MapsToParameterAttribute mtpa = null;
                    // Keeps the first attribute of each kind found and ignores later ones.
                    foreach (object anAttribute in attributes) {
                        if (mtpa == null) {
                            mtpa = anAttribute as MapsToParameterAttribute;
                        }
                        if (ltfa == null) {
                            ltfa = anAttribute as LocalizedTextFieldAttribute;
                        }
                    }
                    if (mtpa != null && ltfa != null) {
                        if (commands[i].parameterData.getValue(members[j].Name) != null) {
                            // E.g. command refName "intro" and member "text" give the identifier
                            // base key + "/commands/intro/params/text".
                            returnList.Add(new Localization.LocalizedTextField{
                                identifier = getCommandTranslationKey(commands[i].refName)+"/params/"+members[j].Name,
                                baseText = commands[i].parameterData.getValue(members[j].Name)
                            });
                        }
                    }
                }
            }

            // Objectives
            
            for (int i = 0; i < objectives.Count; i++) {
                // All objectives share the ObjectiveData field set, so every marked field is
                // emitted for every objective. The field's current value becomes the base text,
                // under base key + "/objectives/<refName>/<fieldName>".
                FieldInfo[] fields = typeof(ObjectiveData).GetFields();
                for (int j = 0; j < fields.Length; j++) {
                    object[] attributes = fields[j].GetCustomAttributes(true);
                    LocalizedTextFieldAttribute ltfa = null;
                    foreach (object anAttribute in attributes) {
                        if (ltfa == null) {
                            ltfa = anAttribute as LocalizedTextFieldAttribute;
                        }
                    }
                    if (ltfa != null) {
                        returnList.Add(new Localization.LocalizedTextField {
                            identifier = getObjectiveTranslationKey(objectives[i].refName+"/"+fields[j].Name),
                            baseText = fields[j].GetValue(objectives[i]).ToString()
                        });
                    }
                }
            }

            return returnList;
        }

        public string getCommandTranslationKey(string cRefName)
        {
            return getBaseTranslationKey()+"/commands/"+cRefName;
        }

        public string getObjectiveTranslationKey(string objRefName)
        {
            return getBaseTranslationKey()+"/objectives/"+objRefName;
        }
    }
}
