/*
 * A campaign starmap: a list of star systems, each with a map position, links, space and mission
 * references, ships, a ship generator and shipyard state. The starmap supplies translation entries
 * for its systems' localized fields. These are keyed under the campaign id of the package attached
 * through setCampaignPackage, so that call must come before any key is built. Star systems also
 * build their own keys from their refName.
 */
namespace JALNERO.Core.Data
{
    using JALNERO.Core.Attributes;
    using JALNERO.Core.Data.GameState;
    using JALNERO.Core.Data.Localization;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    [JSONOutputSkip("tradeCost")]
    [LocalizeCancel(new string[] { "displayName" })]
    public class StarmapData : GameData, IHasLocalizationInterface
    {
        public static Dictionary<string, StarmapData> list = new Dictionary<string, StarmapData>();
        public static string extension = "starmap";


        [JSONOutputSkip("prefabName", "tradeCost")]
        public class StarSystemData : GameData
        {
            /// <summary>
            /// Holds each translation key built so far, keyed by field name.
            /// </summary>
            private Dictionary<string, string> keyNameCache = new Dictionary<string, string>();

            public float x;
            public float y;

            /// <summary>
            /// Each new system gets a random GUID string as its refName; findStarSystem and the
            /// translation keys match on this value.
            /// </summary>
            public string refName = Guid.NewGuid().ToString();

            public bool isStartLocation = true;
            public bool shipsCanSpawnHere = false;

            public List<string> links = new List<string>();

            public string spaceData = "";

            public string missionData = "";

            public bool isUsable = true;

            public bool isVisibleOnStarmap = true;

            public int populateItemsOwnerId = 0;

            public float mapSize = 25f;

            public List<ShipStateData> ships = new List<ShipStateData>();

            public ShipGeneratorData shipGeneratorData = new ShipGeneratorData();

            public bool canBuildStationHere = true;

            public List<ShipPresetData> populateItems = new List<ShipPresetData>();

            public List<string> locationEffects = new List<string>();

            public ShipyardStateData shipyardStateData = new ShipyardStateData();

            public class ShipGeneratorData : GameData
            {
                public int nextTurnActivation;
                public int turnInterval;
                public int turnIntervalRandom;
                public bool active;
                public bool initialised;
                public int fleetFactionId;
                public float scale = 1f;
                public bool onlyIfVisible = true;

                public ItemGroupData fleet = new ItemGroupData();

                public int iterationCount = 1;
            }
            /// <summary>
            /// Builds the key from the type name, refName and field name (for example
            /// StarSystemData:abc/description for refName abc) and caches it per field.
            /// </summary>
            public override string getTranslationKey(string fieldName)
            {
                if (!keyNameCache.ContainsKey(fieldName))
                {
                    keyNameCache.Add(fieldName, GetType().Name + ":" + refName + "/" + fieldName);
                }
                return keyNameCache[fieldName];
            }
        }

        public StarmapType starmapType;

        public List<StarSystemData> starSystems = new List<StarSystemData>();

        private CampaignPackage campaignPackage;

        // Linear search by refName; returns the first match, or null if there is none.
        public StarSystemData findStarSystem(string refName)
        {
            for (int i = 0; i < starSystems.Count; i++)
            {
                if (starSystems[i].refName == refName)
                {
                    return starSystems[i];
                }
            }
            return null;
        }

        // For every star system, takes each public field of StarSystemData that carries
        // LocalizedTextFieldAttribute. It emits the field's current text under a key built from
        // the system's refName and the field name; fields without the attribute are skipped.
        public virtual List<LocalizedTextField> getExtraTranslatableFields()
        {
            List<LocalizedTextField> toReturn = new List<LocalizedTextField>();
            for (int i = 0; i < starSystems.Count; i++)
            {
                FieldInfo[] fields = typeof(StarSystemData).GetFields();
                for (int n = 0; n < fields.Length; n++)
                {
                    object[] customAttributes = fields[n].GetCustomAttributes(true);
                    LocalizedTextFieldAttribute ma = null;
                    // Keeps the first LocalizedTextFieldAttribute found among the field's
                    // attributes and ignores any later ones.
                    for (int v = 0; v < customAttributes.Length; v++)
                    {
                        if (ma == null)
                        {
                            ma = customAttributes[v] as LocalizedTextFieldAttribute;
                        }
                    }
                    if (ma == null) continue;
                    // A null field value throws at ToString. Example: with campaign id c1, refName
                    // abc and field description, the identifier is
                    // StarmapData:c1/starmap/locations/abc/description.
                    toReturn.Add(new LocalizedTextField()
                    {
                        identifier = getStarmapDataTranslationKey(starSystems[i].refName + "/" + fields[n].Name),
                        baseText = fields[n].GetValue(starSystems[i]).ToString()
                    });
                }
            }
            return toReturn;
        }

        public string getStarmapDataTranslationKey(string objRefName)
        {
            return getBaseTranslationKey() + "/locations/" + objRefName;
        }

        // Uses the runtime type name, so a subclass yields its own prefix; throws
        // NullReferenceException if no campaign package has been set.
        public string getBaseTranslationKey()
        {
            return GetType().Name + ":" + getCampaignPackage().campaignData.campaignId + "/starmap";
        }

        public void setCampaignPackage(CampaignPackage cp)
        {
            campaignPackage = cp;
        }

        public CampaignPackage getCampaignPackage()
        {
            return campaignPackage;
        }
    }
}
