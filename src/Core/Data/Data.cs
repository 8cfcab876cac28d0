/*
 * Defines the game's content data classes: strategic bonuses, tech trees and their nodes, turrets,
 * veterancy ranks, weapons, weight classes, ship armour and flight values, and a scanner that
 * collects text for translation. TurretData, VeterancyData, WeaponData and WeightClassData each
 * keep a static dictionary keyed by prefabName. Their static init fills it from loadAll, so init
 * must run before any lookup, and a second run would hit duplicate keys. StatInfo attributes on
 * fields label values for stat bars and are read by reflection in StrategicEffect.
 * LocalizedFieldFinder walks GameData objects and asks each one for translation keys through
 * getTranslationKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Attributes;
using JALNERO.UI;
using JALNERO.UI.Common.BarStats;
using UnityEngine.UI;
using System.Reflection;
using JALNERO.Core.GameState;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data.Localization;

#region Objectives + Campaign

namespace JALNERO.Core.Data {
    /// <summary>
    /// A bundle of bonuses where each StatInfo-tagged field is one bonus. Instances are combined
    /// with Add and ranked by size with getSignificantField.
    /// </summary>
    [System.Serializable]
    public class StrategicEffect : GameData {

        [StatInfo("resourcesProduced", "", null, "resources-64", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int resourceBonus = 0;
        [StatInfo("resourcesExtracted", "", null, "resources-64", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int resourceExtract = 0;
        [StatInfo("researchPoints", "", null, "research", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int researchBonus = 0;
        [StatInfo("protomatterBonus", "", null, "protomatter", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int protomatterBonus = 0;
        [StatInfo("constructionSpeedIncrease", "%", null, "crew", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float buildSpeedBuff = 0f;
        [StatInfo("resourceProductionIncrease", "%", null, "resources-64", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float resourceProductionBuff = 0f;
        [StatInfo("researchIncrease", "%", null, "research", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float researchProductionBuff = 0f;
        [StatInfo("protomatterProductionIncrease", "%", null, "protomatter", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float protomatterProductionBuff = 0f;
        [StatInfo("starmapScanRange", "tAU", null, "sensors", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int starmapScanRange = 0;
        [StatInfo("shipRepairRate", "", null, "repair", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float shipRepairRate = 0f;
        [StatInfo("power", "", null, "power", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public int powerNetwork = 0;
        [StatInfo("fallbackProductionRate", "", null, "resources-64", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float fallbackProductivity = 0f;
        
        /// <summary>
        /// Adds b into this instance in place, leaving b unchanged. Most fields are summed, but
        /// shipRepairRate takes the larger value, so 2 combined with 5 gives 5, not 7.
        /// </summary>
        public void Add(StrategicEffect b)
        {
            // Only some fields are folded in. fallbackProductivity keeps this instance's own
            // value.
            resourceBonus += b.resourceBonus;
            resourceExtract += b.resourceExtract;
            researchBonus += b.researchBonus;
            protomatterBonus += b.protomatterBonus;
            buildSpeedBuff += b.buildSpeedBuff;
            resourceProductionBuff += b.resourceProductionBuff;
            researchProductionBuff += b.researchProductionBuff;
            protomatterProductionBuff += b.protomatterProductionBuff;
            starmapScanRange += b.starmapScanRange;
            // Repair rate does not stack: the strongest source wins.
            shipRepairRate = Mathf.Max(shipRepairRate, b.shipRepairRate);
            powerNetwork += b.powerNetwork;
        }

        /// <summary>
        /// Finds the first public member whose StatInfo has the same statName as forAttribute and
        /// returns the absolute value of that field. A float of -3.5 gives 3.5. A field that is
        /// neither int nor float gives 0, and a statName with no match also gives 0.
        /// </summary>
        public float getSignificantFieldValue(StatInfoAttribute forAttribute)
        {
            // Count through the attributes of all fields' (of primitive types)
            // And see if any match the enumeration statName of forAttribute
            foreach (var field in this.GetType().GetMembers())
            {
                foreach (var attr in field.GetCustomAttributes(true))
                {
                    StatInfoAttribute tempStatInfo = attr as StatInfoAttribute;
                    if (tempStatInfo != null && tempStatInfo.statName == forAttribute.statName)
                    {
                        // The cast assumes any member with a StatInfo attribute is a field. In
                        // this class only fields carry the attribute.
                        FieldInfo mvfFieldInfo = (FieldInfo)field;
                        var quickVal = mvfFieldInfo.GetValue(this);
                        var mvfVal = 0f;
                        // int and float are the only field types read. Any other type keeps mvfVal
                        // at 0.
                        if (mvfFieldInfo.FieldType == typeof(float))
                            mvfVal = Mathf.Abs((float)quickVal); 
                        else if (mvfFieldInfo.FieldType == typeof(int))
                            mvfVal = Mathf.Abs((int)quickVal);

                        return mvfVal;
                    }
                }
            }
            return 0f;
        }

        /// <summary>
        /// Returns the StatInfo of the tagged field with the largest absolute value, so the caller
        /// can show an effect's main bonus. With researchBonus 5 and resourceProductionBuff -8, the
        /// result is resourceProductionBuff's attribute. Returns null only if no member has a
        /// StatInfo.
        /// </summary>
        public StatInfoAttribute getSignificantField()
        {
            Type type = this.GetType();
            List<StatData> statInfos = new List<StatData>();
            StatInfoAttribute tempStatInfo = null;
            StatInfoAttribute mvfStatInfo = null;
            float mvfValue = 0f;
            // Count through the attributes of all fields' (of primitive types)
            // And keep the one with the highest absolute value
            foreach (var field in type.GetMembers())
            {
                foreach (var attr in field.GetCustomAttributes(true))
                {
                    tempStatInfo = attr as StatInfoAttribute;
                    if (tempStatInfo != null)
                    {
                        FieldInfo mvfFieldInfo = (FieldInfo)field;
                        var quickVal = mvfFieldInfo.GetValue(this);
                        var mvfVal = 0f;
                        if (mvfFieldInfo.FieldType == typeof(float))
                            mvfVal = Mathf.Abs((float)quickVal); 
                        else if (mvfFieldInfo.FieldType == typeof(int))
                            mvfVal = Mathf.Abs((int)quickVal);

                        // The null test picks the first tagged field even when its value is 0, so
                        // an all-zero effect still returns an attribute. Because the comparison is
                        // strict, a tie keeps the earlier field, and reflection gives members in
                        // no guaranteed order.
                        if (mvfStatInfo == null || mvfValue < mvfVal)
                        {
                            mvfStatInfo = tempStatInfo;
                            mvfValue = mvfVal;
                        }
                    }
                }
            }

            return mvfStatInfo;
        }
    }
}
#endregion

#region TechTree

namespace JALNERO.Core.Data{
    /// <summary>
    /// One campaign's research tree. It owns its nodes and builds translation keys that include the
    /// campaign id, so the same text in different campaigns gets different keys.
    /// </summary>
    [JSONOutputSkip("prefabName", "tradeCost")]
    public class TechTreeData : GameData, IGameState<JALNERO.Core.Data.GameState.StateData.TechTreeStateData>
    {
        public int order;
        [LocalizedTextField]
        public string description = "";
        public List<TechTreeItemData> techTreeItems = new List<TechTreeItemData>();
        /// <summary>
        /// Each new instance starts with a random GUID. Keys built from refName stay the same
        /// across sessions only if a stored value replaces this one.
        /// </summary>
        public string refName = Guid.NewGuid().ToString();
        /// <summary>
        /// Not serialized as a public field. setCampaignPackage must be called before any
        /// translation key is asked for, because getBaseTranslationKey reads campaignData from it.
        /// </summary>
        private CampaignPackage campaignPackage;
        public List<GameDataTechUnlockReference> reverseEngineerableTech = new List<GameDataTechUnlockReference>();

        /// <summary>
        /// Holds one key per field name. A key is built once and reused, so later changes to the
        /// campaign package or refName do not change keys already cached.
        /// </summary>
        private Dictionary<string, string> keyNameCache = new Dictionary<string, string>();

        public JALNERO.Core.Data.GameState.StateData.TechTreeStateData exportStateData()
        {
            throw new NotImplementedException();
        }

        public void importStateData(JALNERO.Core.Data.GameState.StateData.TechTreeStateData data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// TechTree keys need to be uniquely identfied via campaign, as per description of a tech item differing from another.
        /// </summary>
        override public string getTranslationKey(string fieldName)
        {
            // Builds and stores the key on first request. For example, field "description" becomes
            // "TechTreeData:<campaignId>/<refName>/description".
            if (!keyNameCache.ContainsKey(fieldName))
            {
                keyNameCache.Add(fieldName, getBaseTranslationKey() + "/" + fieldName); 
            }
            return keyNameCache[fieldName];
        }

        public string getBaseTranslationKey()
        {
            // GetType().Name is the runtime type's name, so a subclass would get its own prefix.
            return this.GetType().Name + ":" + getCampaignPackage().campaignData.campaignId + "/" + refName;
        }

        public void setCampaignPackage(CampaignPackage cp)
        {
            this.campaignPackage = cp;
        }

        public CampaignPackage getCampaignPackage()
        {
            return this.campaignPackage;
        }

    }
}
#endregion

#region TechNode

namespace JALNERO.Core.Data{
    /// <summary>
    /// One node in a tech tree. It links to what it unlocks through techReference and to the nodes
    /// before it through parentItems.
    /// </summary>
    [JSONOutputSkip("prefabName", "tradeCost")]
    public class TechTreeItemData: GameData
    {
        [ExposeInEditor]
        public bool unlocked;
        public bool isSpacer;
        /// <summary>
        /// Fresh GUID per new instance. Other nodes name this one by this string in their
        /// parentItems.
        /// </summary>
        public string refName = Guid.NewGuid().ToString();
        [ExposeInEditor]
        public bool canBeResearched = true;
        /// <summary>
        /// The three cost fields are shown in the editor only while canBeResearched is true.
        /// </summary>
        [ExposeInEditor, EditorShowIf("canBeResearched", true)]
        public int researchCost = 10;
        [ExposeInEditor, EditorShowIf("canBeResearched", true)]
        public int resourceCost;
        [ExposeInEditor, EditorShowIf("canBeResearched", true)]
        public int protomatterCost;
        [ExposeInEditor]
        public GameDataTechUnlockReference techReference;
        public int treeLevel;
        /// <summary>
        /// Holds refName strings of prerequisite nodes, not object references.
        /// </summary>
        public List<string> parentItems = new List<string>(){};
    }
}
#endregion

#region Turret

namespace JALNERO.Core.Data{
    /// <summary>
    /// Defines a mountable weapon turret. Loaded turrets are stored in the static list by
    /// prefabName. Each instance also provides labels, units and bar maximums for its stats through
    /// the static lookup tables.
    /// </summary>
    public class TurretData : GameDataLootable, IGameDataAttachable, IGameDataTechUnlock {

        public string weaponIntName;
        public string launchFXIntName;
        public Sprite icon;
        public Sprite largeIcon;
        public FireModes fireMode;
        public bool fixedToHull;
        public bool holdFireDefault;
        
        /// <summary>
        /// Filled only by init(). Lookups before init find nothing.
        /// </summary>
        public static Dictionary<string, TurretData> list = new Dictionary<string, TurretData>();

        /// <summary>
        /// The next four tables are shared by all turrets and keyed by field name. They are filled
        /// once by defineNames when the first instance is built.
        /// </summary>
        public static Dictionary<string, string> fieldToNameRef = new Dictionary<string, string>();
        public static Dictionary<string, string> fieldUnitRef = new Dictionary<string, string>();
        public static Dictionary<string, float> fieldMaximumRef = new Dictionary<string, float>();
        public static Dictionary<string, bool> fieldIsPerSecRef = new Dictionary<string, bool>();


        public float pitchMin, pitchMax, pitchLimitMiddle;

        public PortSizes portSize;

        // Used for the basic trade system
        public bool tradeable;
        [StatInfo("armour", "", null, "armour", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float hull;
        [StatInfo("rateOfFire", "", null, "fireRate", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float fireRate;
        [StatInfo("magazineSize", "", null, "magazineSize", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float magazineSize;
        [StatInfo("reloadTime", "", null, "reloadTime", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float reloadTime;
        [StatInfo("turnRate", "", null, "angle", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float turnRate;
        public float powerRequired;

        public float gimbalAngle;


        [LocalizedTextField]
        public string description = "";

        public TargetShare targetShare;

        public bool lookForSecondaryTargets;

        public List<FlightModes> willTarget = new List<FlightModes>();

        public Modifier modifier = new Modifier();

        public ScaleTurret scaleTurret = new ScaleTurret();

        /// <summary>
        /// Fills the shared tables only while they are empty. Without this check, the second
        /// instance would call Add with existing keys and throw.
        /// </summary>
        public TurretData()
        {
            if (fieldToNameRef.Count == 0)
            {
                defineNames();
            }
        }

        /// <summary>
        /// Calls Dictionary.Add with prefabName as the key, so two turrets with the same prefabName
        /// throw.
        /// </summary>
        public static void init()
        {
            foreach (var ship in loadAll<TurretData>())
            {
                list.Add(ship.prefabName, ship);
            }
        }

        public PortSizes getPortSize()
        {
            return this.portSize;
        }

        /// <summary>
        /// Copies the values to a list and keeps those with tradeable set. Order follows the
        /// dictionary's enumeration.
        /// </summary>
        public static List<TurretData> getTradeableTurrets()
        {
            List<TurretData> tradeableTurrets = new List<TurretData>();
            List<TurretData> TurretDataList = new List<TurretData>(TurretData.list.Values);
            for (int i = 0; i < TurretDataList.Count; i++)
            {
                if (TurretDataList[i].tradeable)
                {
                    tradeableTurrets.Add(TurretDataList[i]);
                }
            }
            return tradeableTurrets;
        }

        /// <summary>
        /// Keys must match C# field names, because the lookups below use FieldInfo.Name. tradeCost
        /// is a field from the base class.
        /// </summary>
        public void defineNames()
        {
            fieldToNameRef.Add("tradeCost", "Cost");
            fieldToNameRef.Add("hull", "Hull");
            fieldToNameRef.Add("fireRate", "Fire rate");
            fieldToNameRef.Add("magazineSize", "Magazine size");
            fieldToNameRef.Add("reloadTime", "Reload time");
            fieldToNameRef.Add("powerRequired", "Power required");
            fieldUnitRef.Add("tradeCost", "");
            fieldUnitRef.Add("hull", "");
            fieldUnitRef.Add("fireRate", "/sec");
            fieldUnitRef.Add("magazineSize", "");
            fieldUnitRef.Add("reloadTime", "s");
            fieldUnitRef.Add("powerRequired", "GW");
            fieldMaximumRef.Add("tradeCost", 10000);
            fieldMaximumRef.Add("hull", 2000);
            fieldMaximumRef.Add("fireRate", 20);
            fieldMaximumRef.Add("magazineSize", 100);
            fieldMaximumRef.Add("reloadTime", 20);
            fieldMaximumRef.Add("powerRequired", 1000);
            fieldIsPerSecRef.Add("fireRate", true);
        }


        public Sprite getIcon(string attributeName)
        {
            return JALNERO.UI.UIController.effectIcons[attributeName];
        }

        /// <summary>
        /// The label falls back to the raw field name if the field has no entry, so "turnRate"
        /// shows as "turnRate".
        /// </summary>
        public string fieldToName(FieldInfo field)
        {
            string toReturn = field.Name;
            if (fieldToNameRef.ContainsKey(field.Name))
            {
                toReturn = fieldToNameRef[field.Name];
            }
            return toReturn;
        }   

        public string fieldUnit(FieldInfo field)
        {
            string toReturn = "";
            if (fieldUnitRef.ContainsKey(field.Name))
            {
                toReturn = fieldUnitRef[field.Name];
            }
            return toReturn;
        }   

        /// <summary>
        /// Gives the bar's full-scale value. A field with no entry gets 100, while hull gets 2000,
        /// so a hull of 500 fills a quarter of its bar.
        /// </summary>
        public float fieldMaximum(FieldInfo field)
        {
            float toReturn = 100f;
            if (fieldMaximumRef.ContainsKey(field.Name))
            {
                toReturn = fieldMaximumRef[field.Name];
            }
            return toReturn;
        }   

        /// <summary>
        /// Only the presence of the key counts here. The stored bool value is never read.
        /// </summary>
        public bool fieldIsPerSec(FieldInfo field)
        {
            if (fieldIsPerSecRef.ContainsKey(field.Name))
            {
                return true;
            }
            return false;
        }

        public string getPrefabName()
        {
            return prefabName;
        }

        /// <summary>
        /// The next members implement the attachable and tech-unlock interfaces with fixed answers:
        /// no module type, not for stations, always on the tech tree, and no reverse-engineering
        /// needed.
        /// </summary>
        public PortModuleTypes getModuleType()
        {
            return PortModuleTypes.None;
        }

        public bool forStation()
        {
            return false;
        }

        public Sprite getIcon()
        {
            return largeIcon;
        }
        /// <summary>
        /// Passes the key built from "displayName" along with the stored text to Localize.GetText.
        /// </summary>
        public string getDisplayName()
        {
            return Localize.GetText(getTranslationKey("displayName"), displayName);
        }

        public bool getVisibleOnTechTree()
        {
            return true;
        }

        public string getDescription()
        {
            return Localize.GetText(getTranslationKey("description"), description);
        }

        public int GetReverseEngineeringRequired()
        {
            return 0;
        }
    }
}
#endregion

#region Veterancy

namespace JALNERO.Core.Data{
    /// <summary>
    /// One veterancy rank, reached when a unit's experience meets xpRequired.
    /// </summary>
    [System.Serializable]
    public class VeterancyData : GameDataGlobal
    {
        public int xpRequired, rankIndex, cost;

        public Effect effect = new Effect();

        public static Dictionary<string, VeterancyData> list = new Dictionary<string, VeterancyData>();
        
        /// <summary>
        /// Rebuilt by init(). getRankFromXp depends on this list being sorted by xpRequired.
        /// </summary>
        public static List<VeterancyData> byXpAscending = new List<VeterancyData>();

        public static void init()
        {
            foreach (var data in loadAll<VeterancyData>())
            {
                list.Add(data.prefabName, data);
            }

            // The LINQ orderby is a stable sort, so ranks with equal xpRequired keep the
            // dictionary's order.
            byXpAscending = (from entry in list orderby entry.Value.xpRequired select entry).Select(kp => kp.Value).ToList();
        }

        /// <summary>
        /// Takes ranks from the start of the sorted list while their threshold is at most unitXp,
        /// then returns the last one taken. With thresholds 0, 100 and 300, an xp of 250 returns
        /// the 100 rank. Last() throws on an empty sequence, so unitXp must be at least the lowest
        /// threshold and init must already have run.
        /// </summary>
        public static VeterancyData getRankFromXp(float unitXp)
        {
            return byXpAscending.TakeWhile(x => x.xpRequired <= unitXp).Last();
        }
    }
}
#endregion

#region WarFX

namespace JALNERO.Core.Data{
    /// <summary>
    /// Defines one weapon's projectile or beam: flight, fuse, blast and the effects it applies.
    /// </summary>
    public class WeaponData : GameDataGlobal, IHasBlastRadius
    {
        public static Dictionary<string, WeaponData> list = new Dictionary<string, WeaponData>();
        public Sprite icon, largeIcon;
        public float inaccuracy;
        public float duration;
        [StatInfo("range", "", null, "range", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float range;
        public float lifespan;
        public Fuse fuse;
        public float fuseValue;
        [StatInfo("blastRadius", "", null, "blastRadius", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float blastRadius;
        public float blastRadiusTime;

        public bool parentToBarrel;

        public float warmUp;
        
        public bool isBeam;

        public bool isMissile;

        public Effect effectToSelf = new Effect();
        /// <summary>
        /// This effect's stats are unpacked into the weapon's stat display. It is also the effect
        /// returned through the IHasBlastRadius interface.
        /// </summary>
        [StatUnpack("")]
        public Effect effectToOther = new Effect();

        public JALNERO.Core.Data.Ship.FlightCharacteristics flightCharacteristics = new JALNERO.Core.Data.Ship.FlightCharacteristics();

        public static void init()
        {
            foreach (var attempt in loadAll<WeaponData>())
            {
                list.Add(attempt.prefabName, attempt);
            }
        }

        /// <summary>
        /// Only effectToOther is returned here. effectToSelf is not exposed through this interface.
        /// </summary>
        public Effect GetEffect()
        {
            return effectToOther;
        }

        public float GetRadius()
        {
            return blastRadius;
        }

        public float GetRadiusTime()
        {
            return blastRadiusTime;
        }
    }
}

#endregion

#region WeightClass

namespace JALNERO.Core.Data{
    /// <summary>
    /// Defines one ship weight class. Each value of the WeightClass enum is expected to have
    /// exactly one entry.
    /// </summary>
    [System.Serializable]
    public class WeightClassData : GameDataGlobal
    {
        public int xpValue;

        public static Dictionary<string, WeightClassData> list = new Dictionary<string, WeightClassData>();
        public static Dictionary<WeightClass, WeightClassData> listByEnum = new Dictionary<WeightClass, WeightClassData>();

        public WeightClass enumName;

        /// <summary>
        /// Fills both dictionaries in one pass. A repeated prefabName or enumName makes Add throw.
        /// The count check then logs an error when some enum values were never loaded, but loading
        /// still continues.
        /// </summary>
        public static void init()
        {
            foreach (var data in loadAll<WeightClassData>())
            {
                list.Add(data.prefabName, data);
                listByEnum.Add(data.enumName, data);
            }
            if (listByEnum.Count != Enum.GetNames(typeof(WeightClass)).Length)
            {
                Debug.LogError("Not all WeightClass types are defined");
            }
        }

        /// <summary>
        /// Returns the exact match if there is one. Otherwise it returns the Cruiser entry, then
        /// any loaded entry, and finally null when nothing is loaded. A missing class therefore
        /// falls back to another class's values instead of failing.
        /// </summary>
        public static WeightClassData getFromEnum(WeightClass wc)
        {
            WeightClassData wcd;
            if (listByEnum.TryGetValue(wc, out wcd))
            {
                return wcd;
            }
            else if (listByEnum.ContainsKey(WeightClass.Cruiser)) // Can't recover from something thats not imported
            {
                return listByEnum[WeightClass.Cruiser];
            }
            else if (listByEnum.Count > 0)
            {
                // First() follows dictionary enumeration order, which is not a defined ranking.
                return listByEnum.First().Value;
            }
            return null;
        }
    }
}

#endregion




#region LocalizedFieldFinder

namespace JALNERO.Core.Data.Localization
{
    /// <summary>
    /// Gathers every translatable string from a set of GameData objects as key and base-text pairs.
    /// </summary>
    public class LocalizedFieldFinder
    {
        /// <summary>
        /// Keeps results in input order and does not remove duplicates. An object that appears
        /// twice, or is reachable from two parents, is counted twice.
        /// </summary>
        public static List<LocalizedTextField> findTextFields(List<GameData> gameDataObjectList)
        {
            List<LocalizedTextField> toReturn = new List<LocalizedTextField>();
            foreach(GameData gameDataObject in gameDataObjectList)
            {
                toReturn.AddRange(findTextFieldsInObject(gameDataObject));
            }
            return toReturn;
        }
        /// <summary>
        /// Scans the public instance fields of one object and descends into nested GameData fields.
        /// It adds any extra fields the object supplies through IHasLocalizationInterface at the
        /// end.
        /// </summary>
        private static List<LocalizedTextField> findTextFieldsInObject(GameData gameDataObject)
        {
            var attributesOnObject = gameDataObject.GetType ().GetCustomAttributes (true);
            LocalizeCancelAttribute cancelTextAttribute = null;
            foreach (var attr in attributesOnObject) 
            {
                // Keeps the first LocalizeCancelAttribute found on the type. Any later ones are
                // ignored.
                if (cancelTextAttribute == null)
                    cancelTextAttribute = attr as LocalizeCancelAttribute;
            }
            
            List<LocalizedTextField> toReturn = new List<LocalizedTextField>();

            var fields = gameDataObject.GetType().GetFields();

            foreach(var field in fields)
            {
                if (!field.IsStatic)
                {
                    // Only fields with a LocalizedTextField attribute and a non-empty value are
                    // collected, so blank descriptions produce no key.
                    if (field.GetCustomAttributes(typeof(LocalizedTextFieldAttribute), true).Length > 0 && field.GetValue(gameDataObject).ToString() != "")
                    {
                        // A field named in the cancel attribute is skipped as text. The GameData
                        // check below still runs for it.
                        if (cancelTextAttribute == null || !cancelTextAttribute.fieldNames.Contains(field.Name))
                        {
                            string translationKeyName = gameDataObject.getTranslationKey(field.Name);
                            // If getTranslationKey returns null, the field is logged and dropped
                            // instead of being added with a null identifier.
                            if (translationKeyName == null)
                            {
                                Debug.LogWarning("Couldn't find localization identifier for "+field.Name+" in '"+gameDataObject.displayName+"' ("+gameDataObject.getFilename()+")");
                                continue;
                            }
                            toReturn.Add(
                                new LocalizedTextField() { 
                                    identifier = translationKeyName,
                                    baseText = field.GetValue(gameDataObject).ToString()
                                }
                            );
                            // After a text field is collected, the nested-object check is skipped
                            // for that field.
                            continue;
                        }
                    }
                    // IsSubclassOf excludes the base type itself. Only fields declared with a
                    // subtype of GameData are descended into, and list fields are not.
                    if (field.FieldType.IsSubclassOf(typeof(GameData)) && field.GetValue(gameDataObject) != null)
                    {
                        toReturn.AddRange(findTextFieldsInObject((GameData)field.GetValue(gameDataObject)));
                    }
                }
            }

            if (gameDataObject is IHasLocalizationInterface)
            {
                IHasLocalizationInterface locInterface = (IHasLocalizationInterface)gameDataObject;
                toReturn.AddRange(locInterface.getExtraTranslatableFields());
            }
            return toReturn;
        }
    }

    /// <summary>
    /// One translatable string: the key it is stored under and the text in the source language.
    /// </summary>
    public class LocalizedTextField
    {
        public string identifier;
        public string baseText;
    }
}
#endregion

#region Ship
namespace JALNERO.Core.Data.Ship {

    /// <summary>
    /// Armour strength per side of a ship. Values above 1 reduce incoming damage and values below 1
    /// increase it.
    /// </summary>
    [Serializable]
    public class ArmourFacings : GameData {

        [StatInfo("foreArmour", "", null, "foreArmour", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, true)]
        public float foreArmour = 1.2f;

        [StatInfo("sideArmour", "", null, "sideArmour", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, true)]
        public float sideArmour = 1f;

        [StatInfo("aftArmour", "", null, "aftArmour", JALNERO.UI.Common.BarStats.StatData.StatType.Item, null, true)]
        public float aftArmour = 0.7f;

        /// <summary>
        /// Get the right modifier value from hitting this armour on a specific direction
        /// </summary>
        /// <param name="hitDirection"></param>
        /// <returns></returns>
        public float GetModifierValue(Vector3 hitDirection)
        {
            if (hitDirection == Vector3.up 
                || hitDirection == Vector3.down
                || hitDirection == Vector3.left 
                || hitDirection == Vector3.right)
            {
                // Up, down, left and right all count as side hits.
                return (1.0f - sideArmour) + 1f;
            }
            else if (hitDirection == Vector3.forward)
            {
                return (1.0f - foreArmour) + 1f;
            }
            else if (hitDirection == Vector3.back)
            {
                return (1.0f - aftArmour) + 1f;
            }
            return 1f;
        }
    }

    /// <summary>
    /// Movement and turning values for a ship. WeaponData also uses it for projectile flight.
    /// </summary>
    [Serializable]
    public class FlightCharacteristics : GameData
    {
        [StatInfo("speed", "m/s", null, "speed", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float movementSpeed;
        public float movementInertia;
        [StatInfo("turnSpeed", "deg/s", null, "angle", JALNERO.UI.Common.BarStats.StatData.StatType.Item)]
        public float turnSpeed;
        public float turnInertia, bankMax, bankRate;
    }

    /// <summary>
    /// Plain multipliers, one for each hull and flight value. Nothing in this class applies them.
    /// </summary>
    public class ScaleShip : GameData
    {
        public float hullScale, turnInertiaScale, movementInertiaScale, movementSpeedScale, turnSpeedScale;
    }
}
#endregion
