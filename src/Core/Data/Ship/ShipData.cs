/*
 * Defines a static ship type: its stats, flags, loadout slots, blast radius and drop and build
 * data, with StatInfo attributes tagging the fields shown as UI stats. init() fills the shared
 * registry `list` from GameData.loadAll, keyed by prefabName, so getCapitalShips and
 * getTradeableShips return empty lists until it has run. The first constructed instance fills
 * three static lookup tables that give field display names, units and bar maximums.
 * PostLoadProcess runs after loading: it rebuilds a default loadout that does not match the prefab
 * and loads the beauty-shot sprite. Warning 0618 (use of obsolete members) is turned off for the
 * whole file and restored at its end.
 */
#pragma warning disable 0618

using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Reflection;
using JALNERO.Core.Attributes;
using JALNERO.Core.Database.Localization;

namespace JALNERO.Core.Data.Ship
{
    [System.Serializable]
    public class ShipData : GameDataLootable, IGameDataTechUnlock, IHasBlastRadius
    {
        /// <summary>
        /// Defaults to 3 and is returned unchanged by GetReverseEngineeringRequired.
        /// </summary>
        public int reverseEngineeringTimes = 3;

        /// <summary>
        /// Shared by all instances. init() inserts with Add, so a duplicate prefabName, or a second
        /// call to init(), throws ArgumentException.
        /// </summary>
        public static Dictionary<string, ShipData> list = new Dictionary<string, Data.Ship.ShipData>();
        /// <summary>
        /// These three tables are static and filled once by defineNames, from the constructor of
        /// the first ShipData created.
        /// </summary>
        public static Dictionary<string, string> fieldToNameRef = new Dictionary<string, string>();
        public static Dictionary<string, string> fieldUnitRef = new Dictionary<string, string>();
        public static Dictionary<string, float> fieldMaximumRef = new Dictionary<string, float>();


        /// <summary>
        /// getDescription passes this value to Localize.GetText together with the "description"
        /// translation key.
        /// </summary>
        [LocalizedTextField]
        [StatInfo("description", "", null, "", JALNERO.UI.Common.BarStats.StatData.StatType.ItemWithText, new string[] { "backgroundInfo" }, false)]
        public string description = "";
        [StatInfo("manufacturer", "", null, "", JALNERO.UI.Common.BarStats.StatData.StatType.ItemWithText, new string[] { "backgroundInfo" }, false)]
        public string manufacturer = "";
        [StatInfo("enteredService", "", null, "", JALNERO.UI.Common.BarStats.StatData.StatType.ItemWithText, new string[] { "backgroundInfo" }, false)]
        public string inServiceYear = "";



        public int crewCost;
        public int commandPointCost;
        public bool tradeable;

        public Sprite sprite;

        public Sprite renderedSprite;
        /// <summary>
        /// Private and null until PostLoadProcess loads it; GetBeautyShot is the only reader.
        /// </summary>
        private Sprite beautyShot;

        public float radius;
        public float menuRadius;

        [StatInfo("hull", "", null, "armour", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public float hull;
        public float ore;
        /// <summary>
        /// The StatInfo attribute carries its own unit string, separate from the "km" recorded for
        /// this field in fieldUnitRef.
        /// </summary>
        [StatInfo("starmapScanRange", "tAU", null, "sensors", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public float starmapScanRange;
        /// <summary>
        /// Both upkeep fields share the "upkeepCost" label and differ only in their icon key.
        /// </summary>
        [StatInfo("upkeepCost", "", null, "resources-upkeep", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public int upkeepResourceCost;
        [StatInfo("upkeepCost", "", null, "protomatter", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public int upkeepProtomatterCost;
        [StatInfo("oreCapacity", "t", null, "cargo", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public int oreStorage;

        public bool hasFixedWeapon;
        public int marineForce;
        public int squadronSize;

        public bool showOnTechTree = true;

        [StatInfo("weightClass", "", null, "", JALNERO.UI.Common.BarStats.StatData.StatType.ItemWithText, new string[] { "backgroundInfo" }, false)]
        public WeightClass weightClass;
        public string weightClassIconOverride = "";
        [StatInfo("foreSideAftArmour", "", null, "foreSideAftArmour", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, true)]
        public ArmourFacings armourFacings = new ArmourFacings();
        /// <summary>
        /// StatUnpack marks the nested characteristics object for unpacking rather than display as
        /// one stat.
        /// </summary>
        [StatUnpack()]
        public FlightCharacteristics flightCharacteristics = new FlightCharacteristics();
        public FlightModes flightMode;
        public List<FlightModes> canTarget = new List<FlightModes>();
        public bool canChangeWeaponTarget;
        public bool awardsXp = true;
        public bool AIObstacleDetectionEnabled;
        public JALNERO.Core.Tactical.Ship.AI.MoveActions defaultAttackMethod;
        public bool attackBroadside;
        public bool obstructsJump;
        // Default special for setting up for UI.
        public UIButtonType uiButtonType = UIButtonType.Stacked;
        public enum UIButtonType
        {
            None,
            Single,
            Stacked
        }
        public bool GUIButton;
        public bool isSelectable;
        public bool canBePassivelyTargetted = true;

        public bool canBeTargeted = true;

        public bool isJumpGate;
        public bool isStation;
        public bool isUndercover;
        public bool hasFitting;
        public bool hasOwnershipPriority;
        public bool isControlPoint;
        public bool isTemporary;
        public bool defaultCaptureAndKeep = true;
        public bool canCapture;

        public bool canBeMined;
        public bool canMine;
        public bool canDetonate;

        public bool canProcessOre;
        public ExplodeTypes explodeType;
        public enum ExplodeTypes
        {
            Capital,
            Small
        }
        public bool subExplosions;
        public bool disintegrateExplosion;

        /// <summary>
        /// Starts as an empty loadout; PostLoadProcess replaces it when its preset names a
        /// different prefab.
        /// </summary>
        public LoadoutData defaultLoadout = new LoadoutData();
        public List<Slot> slots = new List<Slot>();
        /// <summary>
        /// Port slot on the ship type. getSlot matches on slotId, not on list index.
        /// </summary>
        public class Slot : GameData
        {
            public int slotId;
            public SubsystemTypes subsystemType;
            public PortSizes portSize;
            public List<PortModuleTypes> portModuleType = new List<PortModuleTypes>();
        }

        public int buildTime;
        public float blastRadius;
        public float blastRadiusTime;
        public Effect blastRadiusEffect = new Effect();
        public Modifier blastRadiusModifier = new Modifier();

        [StatInfo("deployLimit", "", null, "launches", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public int deployLimit;
        [StatInfo("hangarCapacity", "", null, "launches", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, false)]
        public int hangerCapacity;
        public float hangerConsumed;

        [StatUnpack("eachTurn")]
        public StrategicEffect strategicEffect = new StrategicEffect();
        public ScaleShip scaleShip = new ScaleShip();

        public List<DropData> DropData = new List<DropData>();
        public List<BuildData> BuildData = new List<BuildData>();

        public string voiceoverSet = "";

        public ShipData()
        {
            // The Count check makes only the first construction fill the tables. defineNames uses
            // Add, so running it again would throw on duplicate keys.
            if (fieldToNameRef.Count == 0)
            {
                defineNames();
            }
        }

        public override void PostLoadProcess()
        {
            // this fixes deep copy loose feilds when static or struct copy has changed.
            if (defaultLoadout.shipPresetData.shipPrefabName != prefabName)
            {
                // CreateBlank builds the replacement from this type, so afterwards the loadout
                // matches prefabName.
                defaultLoadout = LoadoutData.CreateBlank(this);
            }

            // Only the last path segment is used: a prefabName of "Ships/Corvette" loads
            // "UI/renders/shipBeauty/Corvette". A name without '/' is used whole. Resources.Load
            // returns null when no sprite exists at that path.
            beautyShot = Resources.Load<Sprite>("UI/renders/shipBeauty/" + prefabName.Split('/').Last());
        }

        /// <summary>
        /// Types whose flightMode is CapitalShip. Returns an empty list before init() or when none
        /// match.
        /// </summary>
        public static List<ShipData> getCapitalShips()
        {
            List<ShipData> ships = new List<ShipData>();
            // Copies the registry values into a list first, then filters by index; the result
            // keeps the dictionary's enumeration order.
            List<ShipData> rows = new List<ShipData>(list.Values);
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].flightMode == FlightModes.CapitalShip)
                {
                    ships.Add(rows[i]);
                }
            }
            return ships;
        }

        /// <summary>
        /// Same scan as getCapitalShips, filtered on the tradeable flag; empty before init().
        /// </summary>
        public static List<ShipData> getTradeableShips()
        {
            List<ShipData> ships = new List<ShipData>();
            List<ShipData> rows = new List<ShipData>(list.Values);
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].tradeable)
                {
                    ships.Add(rows[i]);
                }
            }
            return ships;
        }

        public static void init()
        {
            // Must run once before the registry queries. The registry key is each loaded type's
            // prefabName.
            foreach (ShipData i in GameData.loadAll<ShipData>())
            {
                list.Add(i.prefabName, i);
            }
        }

        public string fieldToName(FieldInfo field)
        {
            // Falls back to the raw field name when no display name is registered, e.g. "ore"
            // comes back as "ore".
            string name = field.Name;
            if (fieldToNameRef.ContainsKey(field.Name))
            {
                name = fieldToNameRef[field.Name];
            }
            return name;
        }

        public string fieldUnit(FieldInfo field)
        {
            // Fields without a registered unit get an empty string.
            string unit = "";
            if (fieldUnitRef.ContainsKey(field.Name))
            {
                unit = fieldUnitRef[field.Name];
            }
            return unit;
        }

        public float fieldMaximum(FieldInfo field)
        {
            // Fields without a registered maximum use 100; "hull" yields 20000 from defineNames.
            float max = 100.0f;
            if (fieldMaximumRef.ContainsKey(field.Name))
            {
                max = fieldMaximumRef[field.Name];
            }
            return max;
        }

        public Sprite getIcon(string attributeName)
        {
            return JALNERO.UI.UIController.effectIcons[attributeName];
        }

        public void defineNames()
        {
            // Only "hull" and "starmapScanRange" are registered, so every other field falls back
            // to the defaults in fieldToName, fieldUnit and fieldMaximum.
            fieldToNameRef.Add("hull", "Hull");
            fieldToNameRef.Add("starmapScanRange", "Starmap sensor range");

            fieldUnitRef.Add("hull", "");
            fieldUnitRef.Add("starmapScanRange", "km");

            fieldMaximumRef.Add("hull", 20000);
            fieldMaximumRef.Add("starmapScanRange", 100);
        }

        public string getPrefabName()
        {
            return prefabName;
        }

        public Slot getSlot(int slotId)
        {
            // Linear scan that returns the first slot with a matching slotId, or null when none
            // matches or the list is empty.
            for (int a = 0; a < slots.Count; a++)
            {
                if (slots[a].slotId == slotId)
                {
                    return slots[a];
                }
            }
            return null;
        }

        public Sprite getIcon()
        {
            return renderedSprite;
        }

        public Sprite GetBeautyShot()
        {
            return beautyShot;
        }

        public string getDisplayName()
        {
            // Passes the translation key for "displayName" together with the raw displayName to
            // Localize.GetText.
            return Localize.GetText(getTranslationKey("displayName"), displayName);
        }

        public bool getVisibleOnTechTree()
        {
            return showOnTechTree;
        }

        public string getDescription()
        {
            return Localize.GetText(getTranslationKey("description"), description);
        }

        public bool hasModuleSlots()
        {
            // True as soon as one slot has subsystem type Module; false for an empty slot list.
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].subsystemType == SubsystemTypes.Module)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetRadiusTime()
        {
            // This and the next two getters expose the blast-radius fields for IHasBlastRadius
            // without changing them.
            return blastRadiusTime;
        }

        public float GetRadius()
        {
            return blastRadius;
        }

        public Effect GetEffect()
        {
            return blastRadiusEffect;
        }

        public int GetReverseEngineeringRequired()
        {
            return reverseEngineeringTimes;
        }
    }
}
#pragma warning restore 0618
