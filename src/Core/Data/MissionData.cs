/*
 * Defines a mission on top of the script controller: launch and camera settings, ship generation,
 * rewards, cutscene commands and timers. It also supplies the keys and field lists used for
 * localisation. Command and condition classes are resolved by name inside fixed namespaces of the
 * DFCore assembly. Every translation key starts from a base key made of the runtime type name, the
 * campaign id and refName, and per-field keys are cached until a new campaign package is set. Node
 * lookups fall back from the controller's own nodes to the mission timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Attributes;
using JALNERO.Core.Common;
using JALNERO.Core.Data.DFEditor;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Data.Localization;
using JALNERO.Core.DFScript.Missions.Commands;
using JALNERO.UI;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace JALNERO.Core.Data
{
	[JSONOutputSkip(new string[] 
	{
		"tradeCost"
	})]
	public class MissionData : DFScriptController, IHasLocalizationInterface
	{
		public enum PopulateMode{
			Everything,
			MissionItemsAndAsteroids,
			MissionItemsOnly,
			MissionItemsAndAsteroidsNoStation,
			MissionItemsOnlyNoStation,
		}
		
		[JSONOutputSkip(new string[]
		{
			"prefabName",
			"tradeCost"
		})]
		[ExposeInEditor(new string[]
		{
			"displayName"
		})]
		public class MissionTimerData : DFScriptItemBase
		{
			// True when any output in the activate, deactivate or finish lists targets the given
			// refName.
			public bool hasCommand(string commandRefName)
			{
				return onActivate.Count(o=>o.targetRefName==commandRefName)>0 || onDeactivate.Count(o=>o.targetRefName==commandRefName)>0 || onFinish.Count(o => o.targetRefName == commandRefName) > 0;
			}

			// Returns a new list on each call, in activate, deactivate, finish order; the Output
			// objects in it are the timer's own.
			public List<Output> getAllCommandOutputs()
			{
				var res = new List<Output>();
				res.AddRange(onActivate);
				res.AddRange(onDeactivate);
				res.AddRange(onFinish);
				return res;
			}
			
			[ExposeInEditor,EditorFieldName("Seconds")]
			public int seconds = 0;
			
			[ExposeInEditor,EditorFieldName("Show to player")]
			public bool showToPlayer = true;

			[ExposeInEditor, NodePortType(DFScriptController.PortType.Bool)] 
			public Input activate = new Input();
			[ExposeInEditor, NodePortType(DFScriptController.PortType.Bool)] 
			public Input deactivate = new Input();

			[ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)] 
			public List<Output> onActivate = new List<Output>();
			[ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)] 
			public List<Output> onDeactivate = new List<Output>();
			[ExposeInEditor, EditorEventList, NodePortType(DFScriptController.PortType.Bool)] 
			public List<Output> onFinish = new List<Output>();

		}

		public static string extension = "mission";

		public bool generateShipsActive = false;
		public int generateShipsFleetFactionId = 0;
		public int generateShipsTurnsRandomise = 0;

		public bool useStartCameraPosition = false;
		public float startCameraDistance = 0;
		public string refName = "";

		public string starSystem = "";
		
		[LocalizedTextField] public string description = "";

		[LocalizedTextField] public string teaser = "";

		public int itemGroupsFactionInPreview=0;

		public string authorName = "";

		public string authorEmail = "";

		[LocalizedTextField] public string missionCompleteTextHeadline = "";

		[LocalizedTextField] public string missionCompleteTextDescription = "";

		public bool showMissionReport = true;
		public bool isPrimaryMission = true;

		public bool generateShipsOnlyIfVisible = true;

		public bool wormholeExitAvailable = true;

		public bool allowExcessShips = false;

		public ItemGroupData generateShipsFleet = new ItemGroupData();
		public int generateShipsTurns = 5;
		public float generateShipsScale = 1;
		public bool showMissionStartCaption = true;
		public bool showMissionNameCaption = true;
		public bool showMissionDescriptionCaption = true;
		public int threatReduction = 3;
		public LaunchOverridesData testOverrides = new LaunchOverridesData();

		public Vector3 startCameraRotation = Vector3.zero;
		public Vector3 startCameraPosition = Vector3.zero;

		public PopulateMode populateMode = PopulateMode.MissionItemsAndAsteroids;
		public List<ItemGroupData> itemGroupsInPreview = new List<ItemGroupData>();
		public GameState.StateData.TechFactionData techInPreview = new GameState.StateData.TechFactionData();

		public List<MissionCutsceneCommand> cutsceneCommands = new List<MissionCutsceneCommand>();

		public List<MissionRewardData> rewards = new List<MissionRewardData>();

		public List<MissionTimerData> missionTimers = new List<MissionTimerData>();
		
		
		[JSONOutputSkip(new string[]
		{
			"prefabName",
			"displayName",
			"tradeCost"
		})]
		public class MissionCutsceneCommand : GameData
		{
			// Each new instance gets its own GUID as a default name.
			public string refName = Guid.NewGuid().ToString();
			public DFScriptController.CommandData commandData = new DFScriptController.CommandData();
		}
		public enum RewardType
		{
			HullBlueprintAward = 0,
			ResourceAward = 1,
			TurretBlueprintAward = 2,
			ShipAward = 3
		}

		[JSONOutputSkip(new string[]
		{
			"prefabName",
			"displayName",
			"tradeCost"
		})]
		public class MissionRewardData : GameData
		{
			public Common.DropAwards.AwardFactory.AwardType rewardType;
			public int value = 0;
			public string rewardPrefabName = "";
			public ShipPresetData shipPresetData = new ShipPresetData();
			public int count = 1;
			public string objectiveLink = "";
			public bool showRewardBefore = true;
		}

		// These namespaces point command and condition lookups at the mission-specific classes.
		public override string getCommandPoolNamespace()
		{
			return "JALNERO.Core.DFScript.Missions.Commands";
		}
		
		public override string getConditionsPoolNamespace()
		{
			return "JALNERO.Core.DFScript.Missions.Conditions";
		}
		
		public override string getCommandPool()
		{
			// Yields the namespace followed by ".{0}, DFCore"; substituting a class name for {0}
			// gives an assembly-qualified type name.
			return getCommandPoolNamespace()+".{0}, DFCore";
		}
		public override string getConditionsPool()
		{
			return getConditionsPoolNamespace()+".{0}, DFCore";
		}

		// Maps a field name to its full key. Entries embed refName and the campaign id, and the
		// cache is cleared only when the campaign package changes.
		private Dictionary<string, string> keyNameCache = new Dictionary<string, string>();
		
		public override string getTranslationKey(string fieldName)
		{
			// For a MissionData in campaign "c1" with refName "mission/a.mission", field "teaser"
			// yields "MissionData:c1/mission/a.mission/teaser".
			if (!keyNameCache.ContainsKey(fieldName))
				keyNameCache.Add(fieldName, getBaseTranslationKey()+"/"+fieldName);
			return keyNameCache[fieldName];
		}
		
		// The key prefix uses the runtime type name, so a subclass produces keys under its own
		// type name.
		public string getBaseTranslationKey()
		{
			// This one refName is keyed under "global" instead of a campaign id, so building its
			// keys does not touch the campaign package.
			if (refName == "mission/killallmain.mission")
				return GetType().Name + ":global" + "/" + refName;
			
			return GetType().Name+":" + base.getCampaignPackage().campaignData.campaignId + "/" + refName;
		}

		//if a fields value is something other than string is does not to levarage off the inbuilt reflection translation method
		//we mark this in the mission file like:
		//   commands[0].parameterData.getValue("description")
		public virtual List<LocalizedTextField> getExtraTranslatableFields()
		{
			var result = new List<LocalizedTextField>();
			// For each command, its class is resolved by name. Every member carrying both
			// MapsToParameter and LocalizedTextField is collected when the command's parameters
			// hold a value for it, keyed as base/commands/<command refName>/params/<member>.
			for (int i = 0; i < commands.Count; i++)
			{
				var fields = (Type.GetType(getFullyQualifiedCommandName(commands[i].command))).GetMembers();
				for (int j = 0; j < fields.Length; j++)
				{
					var attribs=fields[j].GetCustomAttributes(true);
					Attributes.LocalizedTextFieldAttribute textFieldAttribute = null;
					Attributes.MapsToParameterAttribute mapsToParameterAttribute = null;
					// Keeps the first attribute of each kind found on the member.
					foreach (var attrib in attribs)
					{
						if (mapsToParameterAttribute==null)
							mapsToParameterAttribute=attrib as Attributes.MapsToParameterAttribute;
						if (textFieldAttribute == null)
							textFieldAttribute = attrib as Attributes.LocalizedTextFieldAttribute;
					}

					// Members whose parameter has no value are skipped, so unset text produces no
					// entry.
					if (mapsToParameterAttribute != null && textFieldAttribute != null && commands[i].parameterData.getValue(fields[j].Name) != null)
					{
						result.Add(
							new LocalizedTextField()
							{
								identifier = getCommandTranslationKey(commands[i].refName) + "/params/" + fields[j].Name, 
								baseText = commands[i].parameterData.getValue(fields[j].Name),
							}
						);
					}
				}
			}
			
			// Item groups contribute every LocalizedTextField field of ItemGroupData, keyed as
			// base/itemGroup/<group refName>/<field>.
			for (int i = 0; i < itemGroups.Count; i++)
			{
				var fields = typeof(ItemGroupData).GetFields();

				// A LocalizeCancel attribute on ItemGroupData itself names fields to leave out
				// even though they are marked as localised; only the first one found is used.
				var attribs=typeof(ItemGroupData).GetCustomAttributes(true);
				Attributes.LocalizeCancelAttribute lca = null;
				foreach (var attrib in attribs)
				{
					if (lca==null)
						lca=attrib as Attributes.LocalizeCancelAttribute;
				}
				
				
				for (int j = 0; j < fields.Length; j++)
				{
					var fieldAttribs=fields[j].GetCustomAttributes(true);
					Attributes.LocalizedTextFieldAttribute textFieldAttribute = null;
					foreach (var attrib in fieldAttribs)
					{
						if (textFieldAttribute == null)
							textFieldAttribute = attrib as Attributes.LocalizedTextFieldAttribute;
					}

					if (textFieldAttribute != null)
					{
						if (lca != null)
							if (lca.fieldNames.Contains(fields[j].Name))
								continue;
						
						// baseText is the field's current value passed through ToString, so a
						// non-string field contributes its text form.
						result.Add(
							new LocalizedTextField()
							{	
								identifier = getMissionItemGroupTranslationKey(itemGroups[i].refName + "/" + fields[j].Name), 
								baseText = fields[j].GetValue(itemGroups[i]).ToString()
							}
						);
						
				
					}
				}
			}
			// Objectives follow the same pattern with keys base/objectives/<objective
			// refName>/<field>, but no field is excluded.
			for (int i = 0; i < objectives.Count; i++)
			{
				var fields = typeof(ObjectiveData).GetFields();
				for (int j = 0; j < fields.Length; j++)
				{
					var attribs=fields[j].GetCustomAttributes(true);
					Attributes.LocalizedTextFieldAttribute textFieldAttribute = null;
					foreach (var attrib in attribs)
					{
						if (textFieldAttribute == null)
							textFieldAttribute = attrib as Attributes.LocalizedTextFieldAttribute;
					}

					if (textFieldAttribute != null)
					{
						result.Add(
							new LocalizedTextField()
							{	
								identifier = getObjectiveTranslationKey(objectives[i].refName + "/" + fields[j].Name), 
								baseText = fields[j].GetValue(objectives[i]).ToString()
							}
						);
						
				
					}
				}
			}
			

			return result;
		}

		public string getCommandTranslationKey(string cRefName)
		{
			return getBaseTranslationKey() + "/commands/" + cRefName;
		}
		public string getMissionItemGroupTranslationKey(string migRefName)
		{
			return getBaseTranslationKey() + "/itemGroup/" + migRefName;
		}
		public string getObjectiveTranslationKey(string objRefName)
		{
			return getBaseTranslationKey() + "/objectives/" + objRefName;
		}

		

		// Linear search that returns the first timer with a matching refName, or null.
		public MissionTimerData GetTimer(string refName)
		{
			for (int i=0;i<missionTimers.Count;i++)
			{
				if (missionTimers[i].refName == refName)
					return missionTimers[i];
			}
			return null;
		}

		// Nodes known to the base controller take precedence; a timer is only returned when no
		// base node has that refName.
		public override DFScriptItemBase GetNode(string refName)
		{
			var base_result=base.GetNode(refName);
			if (base_result == null)
			{
				base_result = GetTimer(refName);
			}

			return base_result;
		}

		public override void setCampaignPackage(CampaignPackage cp)
		{
			base.setCampaignPackage(cp);
			// Cached keys embed the previous campaign's id, so they are discarded and rebuilt on
			// the next request.
			keyNameCache.Clear();
		}
	}
}
