/*
 * Bundles one campaign folder's contents: campaign settings, factions, starmap, tech trees,
 * missions and an optional asset bundle. It also keeps static registries of stock and custom
 * packages. init clears both registries and finds folders holding main.campaign: a demo filter for
 * demo builds, plus custom and installed mod.io folders in full builds. It then builds one package
 * per folder, and the constructor either reads each file through load or seeds a new folder with
 * defaults. Assets are read through loadAsset and cached per name until loadAssets or unloadAssets
 * resets them. Lookups favor stock entries over custom ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALNERO.Core.Starmap;
using ModIO;
using UnityEngine;
using JALNERO.Sys;
using JALNERO.Core.GameState;

namespace JALNERO.Core.Data
{
    public class CampaignPackage
    {
        /// <summary>
        /// Keyed by CampaignData.campaignId and filled by init, which clears both first.
        /// </summary>
        public static Dictionary<string, CampaignPackage> stockCampaigns = new Dictionary<string, CampaignPackage>();
        public static Dictionary<string, CampaignPackage> customCampaigns = new Dictionary<string, CampaignPackage>();
        
        public CampaignData campaignData;
        public StarmapData starmapData;
        public FactionData factionData;
        public AssetBundle assetBundle;
        public Dictionary<string, MissionData> missionData = new Dictionary<string, MissionData>();
        public List<TechTreeData> techTreeData = new List<TechTreeData>();
        public string path = "";
        /// <summary>
        /// Assets already pulled from assetBundle, keyed by name; cleared whenever the bundle is
        /// unloaded, because Unload(true) destroys those objects.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();
        public string assetPath = "";
        public string missionPath = "";
        public string starmapPath = "";
        public string campaignDataPath = "";
        public string techTreePath = "";
        public string techTreeLegacyDataPath = "";
        public string factionDataPath = "";

        /// <summary>
        /// With createNew the folder is built and seeded with default files instead of read, so the
        /// target folder is expected to be new. Paths are joined with System.IO.Path.Combine.
        /// </summary>
        public CampaignPackage(string folderFilename, bool createNew = false)
        {
            path = folderFilename;
            assetPath = System.IO.Path.Combine(folderFilename, "assetFile.dfca");
            missionPath = System.IO.Path.Combine(folderFilename, "missions");
            starmapPath = System.IO.Path.Combine(folderFilename, "stars.starmap");
            campaignDataPath = System.IO.Path.Combine(folderFilename, "main.campaign");
            techTreeLegacyDataPath = System.IO.Path.Combine(folderFilename, "techTree.json");
            techTreePath = System.IO.Path.Combine(folderFilename, "techTrees");
            factionDataPath = System.IO.Path.Combine(folderFilename, "factions.json");

            // The folders are created before any write so the files have somewhere to go.
            // factions.json is written by createFactionDataFile. main.campaign and stars.starmap
            // are serialized from a fresh CampaignData and from a new StarMap built on a State of
            // this package. In this path missions, tech trees and starmapData are not read.
            if (createNew) {
                Directory.CreateDirectory(path);
                Directory.CreateDirectory(missionPath);
                Directory.CreateDirectory(techTreePath);
                campaignData = new CampaignData();
                createFactionDataFile();
                
                File.WriteAllText(campaignDataPath, campaignData.getJSONObject(false).ToString());
                File.WriteAllText(starmapPath, new StarMap(new State(this)).getData().getJSONObject(false).ToString());
            } else {
                // Populates the fields from disk; any file that is absent leaves its field null.
                load(folderFilename);
            }
        }

        /// <summary>
        /// Drops an existing bundle with Unload(true), which also destroys assets taken from it,
        /// and clears the cache before reloading. With no asset file, assetBundle stays null and
        /// loadAsset returns null.
        /// </summary>
        public void loadAssets()
        {
            if (assetBundle != null) {
                assetBundle.Unload(true);
                Debug.Log("Unload existing assets...");
            }
            loadedAssets.Clear();
            assetBundle = null;

            if (File.Exists(assetPath)) {
                assetBundle = AssetBundle.LoadFromFile(assetPath);
                Debug.Log("Asset file found + loaded...");
            } else {
                Debug.Log("No asset file found.");
            }
        }

        /// <summary>
        /// Unload(true) destroys objects already taken from the bundle, so the cache is emptied
        /// with it.
        /// </summary>
        public void unloadAssets()
        {
            if (assetBundle != null) {
                assetBundle.Unload(true);
            }
            Debug.Log("Unloading...");
            loadedAssets.Clear();
        }

        /// <summary>
        /// Returns null when no bundle is loaded or the name is empty. Cache hits return directly.
        /// Misses are loaded from the bundle and cached only if found, so a missing name is looked
        /// up again on each call. The key is the name alone, so a cached object is cast to whatever
        /// T a later caller asks for.
        /// </summary>
        public T loadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            if (assetBundle != null && assetName != "") {
                if (loadedAssets.ContainsKey(assetName)) {
                    return (T)loadedAssets[assetName];
                }
                T a = assetBundle.LoadAsset<T>(assetName);
                if (a != null) {
                    loadedAssets.Add(assetName, a);
                }
                return a;
            }
            return null;
        }

        public void createTechTreeFile()
        {
            // Obsoleting
        }

        /// <summary>
        /// Creates the three default factions and writes them to factions.json, replacing any
        /// existing file. Id 0 is the player faction and id 1 the default AI enemy; each lists the
        /// other as an enemy and has eight preferred ship prefabs. Id 2 is a neutral world faction
        /// with no enemies and is not counted for control.
        /// </summary>
        public void createFactionDataFile()
        {
            factionData = new FactionData();
            factionData.factions.Add(new Faction{
                factionId = 0,
                name = "UEN Navy",
                active = true,
                enemies = new List<FactionReference>{new FactionReference{factionId = 1}},
                isAi = false,
                line1 = new Color(0.8f, 0.8f, 0.8f, 1f),
                line2 = new Color(0f, 0f, 0f, 1f),
                areas = new Color(0.325f, 0.482f, 0.804f, 1f),
                mapColor = new Color(0.325f, 0.482f, 0.804f, 1f),
                uniqueType = FactionUniqueType.Player,
                priority = 0,
                countForControl = true,
                preferredShipsAndStations = new List<ShipDataReference>{
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/odysseyCarrier"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/Knight"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/utility"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/refinery"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/heavyCruiser"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/lanceCruiser"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/lightCruiser"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/recon-frigate"}
                    }
                });
            factionData.factions.Add(new Faction {
                factionId = 1,
                name = "D-SEC",
                active = true,
                enemies = new List<FactionReference> {new FactionReference{factionId=0}},
                isAi = true,
                line1 = new Color(0.8f, 0.8f, 0.8f, 1f),
                line2 = new Color(0f, 0f, 0f, 1f),
                areas = new Color(0.659f, 0.2f, 0.2f, 1f),
                mapColor = new Color(0.659f, 0.2f, 0.2f, 1f),
                uniqueType = FactionUniqueType.DefaultEnemy,
                priority = 1,
                countForControl = true,
                preferredShipsAndStations = new List<ShipDataReference>{
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bgHeavyCruiser"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/commandShip"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bggunship"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bgbomber"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/utility"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bigStation"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bgFlagship"},
                        new ShipDataReference{shipDataPrefabName = "Prefabs/Units/Ships/bgDestroyer"}
                    }
                });
            factionData.factions.Add(new Faction {
                factionId = 2,
                name = "World",
                active = true,
                isAi = false,
                line1 = new Color(0.8f, 0.8f, 0.8f, 1f),
                line2 = new Color(0f, 0f, 0f, 1f),
                areas = new Color(0.4f, 0.4f, 0.4f, 1f),
                mapColor = new Color(0.4f, 0.4f, 0.4f, 1f),
                uniqueType = FactionUniqueType.WorldFaction,
                priority = 2,
                countForControl = false
            });
            File.WriteAllText(factionDataPath, factionData.getJSONObject(false).ToString());
        }

        /// <summary>
        /// Stock packages are checked first, so an id present in both registries resolves to the
        /// stock one. An unknown id logs an error and returns null.
        /// </summary>
        public static CampaignPackage getCampaign(string campaignId)
        {
            if (stockCampaigns.ContainsKey(campaignId)) {
                return stockCampaigns[campaignId];
            }
            if (customCampaigns.ContainsKey(campaignId)) {
                return customCampaigns[campaignId];
            }

            Debug.LogError("Unable to find campaign: "+campaignId);
            return null;
        }

        /// <summary>
        /// Merges both registries into a new list; on a duplicate id the stock entry is kept and
        /// the custom one dropped.
        /// </summary>
        public static List<CampaignPackage> getList()
        {
            Dictionary<string, CampaignPackage> all = new Dictionary<string, CampaignPackage>(stockCampaigns);
            foreach (var kv in customCampaigns) {
                if (!all.ContainsKey(kv.Key)) {
                    all.Add(kv.Key, kv.Value);
                }
            }
            return all.Values.ToList();
        }

        /// <summary>
        /// One mission instance shared by all packages, loaded on first use from the stock
        /// campaigns root.
        /// </summary>
        private static MissionData killAllMission = null;

        /// <summary>
        /// Any path containing killallmain.mission is redirected to the shared mission, rebound to
        /// this package. Other paths are exact keys into missionData, which is keyed by mission
        /// refName, and return null when absent.
        /// </summary>
        public MissionData findMission(string pathName)
        {
            if (pathName.Contains("killallmain.mission")) {
                // Return a localized killall mission
                return getKillAllMission(this);
            } else {
                if (missionData.ContainsKey(pathName)) {
                    return missionData[pathName];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Populates the registries and so must run before lookups. Stock folders are always
        /// loaded. Outside demo builds it adds custom folders: the Custom campaigns path if it
        /// exists, plus the directory of each installed subscribed mod.io mod.
        /// </summary>
        public static void init()
        {
            stockCampaigns.Clear();
            customCampaigns.Clear();

            Paths paths = new Paths();
            Dictionary<string, string> campaignPaths = paths.getCampaignPaths(true);
            List<string> campaignFolders = null;
            if (!Service<JALNERO.Sys.SystemService>.GetInstance().runAsDemo()) {
                // Normal version
                campaignFolders = findCampaignFolders(campaignPaths["Stock campaigns"]);
            } else {
                // Demo version
                campaignFolders = findDemoCampaignFolders(campaignPaths["Stock campaigns"]);
            }
            loadCampaignList(campaignFolders, stockCampaigns);

            if (!Service<JALNERO.Sys.SystemService>.GetInstance().runAsDemo()) {
                // Regular version
                List<string> allCustomFolders = new List<string>();
                if (Directory.Exists(campaignPaths["Custom campaigns"])) {
                    allCustomFolders.AddRange(findCampaignFolders(campaignPaths["Custom campaigns"]));
                }

                // mod.io is initialized once. The authentication callback only logs its result and
                // does not gate the subscription query below.
                if (!ModIOUnity.IsInitialized()) {
                    ModIOUnity.InitializeForUser("DustFleetUser");
                    ModIOUnity.IsAuthenticated(r => { 
                        if (r.Succeeded()) {
                            Debug.LogWarning("Authenticated");
                        } else {
                            Debug.LogWarning("Not Authenticated: "+r.message);
                        }
                    });
                }
                Result result;
                // If the query fails, no mod folders are added and nothing is logged; mods not in
                // the Installed state are skipped.
                SubscribedMod[] mods = ModIOUnity.GetSubscribedMods(out result);
                if (result.Succeeded()) {
                    foreach (SubscribedMod sub in mods) {
                        if (sub.status == SubscribedModStatus.Installed) {
                            string subPath = sub.directory;
                            allCustomFolders.AddRange(findCampaignFolders(subPath));
                        }
                    }
                }
                // With no custom folders customCampaigns stays empty, as init cleared it above.
                if (allCustomFolders.Count > 0) {
                    loadCampaignList(allCustomFolders, customCampaigns);
                }
            }
        }

        /// <summary>
        /// Builds a package per folder in list order. A later folder with the same campaignId
        /// replaces the earlier one, so folder order decides which duplicate wins.
        /// </summary>
        private static void loadCampaignList(List<string> folders, Dictionary<string, CampaignPackage> destinationList)
        {
            for (int i = 0; i < folders.Count; i++) {
                CampaignPackage pkg = new CampaignPackage(folders[i]);
                // A folder without a readable main.campaign has no campaignData and is skipped.
                if (pkg.campaignData == null) {
                    Debug.LogError("Unable to load campaign data from: "+folders[i]);
                    continue;
                }
                if (destinationList.ContainsKey(pkg.campaignData.campaignId)) {
                    destinationList[pkg.campaignData.campaignId] = pkg;
                } else {
                    destinationList.Add(pkg.campaignData.campaignId, pkg);
                }
            }
        }

        /// <summary>
        /// Returns each folder below path that holds a main.campaign. Folders whose own name is in
        /// allowedProductionCampaignFolders come first, in that list's order, followed by all
        /// remaining folders in discovery order. E.g. allowed {"a","b"} and found folders x, b, a
        /// give [a, b, x].
        /// </summary>
        public static List<string> findCampaignFolders(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] info = dir.GetFiles("main." + CampaignData.extension, System.IO.SearchOption.AllDirectories);
            List<string> validFolders = new List<string>();
            for (int i = 0; i < Service<SystemService>.GetInstance().allowedProductionCampaignFolders.Length; i++) {
                for (int j = 0; j < info.Length; j++) {
                    // TrimEnd removes a trailing separator so GetFileName yields the folder's last
                    // name rather than an empty string.
                    if (System.IO.Path.GetFileName(info[j].DirectoryName.TrimEnd(System.IO.Path.DirectorySeparatorChar)) == Service<SystemService>.GetInstance().allowedProductionCampaignFolders[i]) {
                        validFolders.Add(info[j].DirectoryName);
                    }
                }
            }
            for (int i = 0; i < info.Length; i++) {
                if (!validFolders.Contains(info[i].DirectoryName)) {
                    validFolders.Add(info[i].DirectoryName);
                }
            }
            return validFolders;
        }

        /// <summary>
        /// Same search as findCampaignFolders but keeps only folders whose name is in
        /// allowedDemoCampaignFolders; all others are dropped.
        /// </summary>
        public static List<string> findDemoCampaignFolders(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] info = dir.GetFiles("main."+CampaignData.extension, System.IO.SearchOption.AllDirectories);
            List<string> validFolders = new List<string>();
            for (int i = 0; i < Service<SystemService>.GetInstance().allowedDemoCampaignFolders.Length; i++) {
                for (int j = 0; j < info.Length; j++) {
                    if (System.IO.Path.GetFileName(info[j].DirectoryName.TrimEnd(System.IO.Path.DirectorySeparatorChar)) == Service<SystemService>.GetInstance().allowedDemoCampaignFolders[i]) {
                        validFolders.Add(info[j].DirectoryName);
                    }
                }
            }
            return validFolders;
        }

        /// <summary>
        /// Reads in a fixed order: campaign settings, tech trees, factions, starmap, then missions.
        /// Each file is optional; a missing or empty file leaves its field null. main.campaign and
        /// stars.starmap must hold exactly one item, while factions.json uses the first of however
        /// many it holds.
        /// </summary>
        private void load(string folderFilename)
        {
            if (File.Exists(System.IO.Path.Combine(folderFilename, "main.campaign"))) {
                List<Defective.JSON.JSONObject> campaignData = GameData.load<CampaignData>(System.IO.Path.Combine(folderFilename, "main.campaign"));
                if (campaignData.Count == 0) {
                    Debug.LogError("No data found in main.campaign");
                } else if (campaignData.Count > 1) {
                    Debug.LogError("Multiple items were found in main.campaign");
                } else {
                    CampaignData outData = new CampaignData();
                    outData.parse(campaignData[0]);
                    // Binds the parsed object to this package; every object loaded here gets the
                    // same binding.
                    outData.setCampaignPackage(this);
                    this.campaignData = outData;
                }
            }

            refreshTechTrees();

            if (File.Exists(System.IO.Path.Combine(folderFilename, "factions.json"))) {
                List<Defective.JSON.JSONObject> factionData = GameData.load<FactionData>(System.IO.Path.Combine(folderFilename, "factions.json"));
                if (factionData.Count == 0) {
                    Debug.LogError("No data found in factions.json");
                } else {
                    FactionData outData = new FactionData();
                    outData.parse(factionData[0]);
                    outData.setCampaignPackage(this);
                    this.factionData = outData;
                    // Runs only when factions.json held data.
                    this.factionData.prepare();
                }
            }

            if (File.Exists(System.IO.Path.Combine(folderFilename, "stars.starmap"))) {
                List<Defective.JSON.JSONObject> starmapData = GameData.load<StarmapData>(System.IO.Path.Combine(folderFilename, "stars.starmap"));
                if (starmapData.Count == 0) {
                    Debug.LogError("No data found in stars.starmap");
                } else if (starmapData.Count > 1) {
                    Debug.LogError("Multiple items were found in stars.starmap");
                } else {
                    StarmapData outData = new StarmapData();
                    outData.parse(starmapData[0]);
                    outData.setCampaignPackage(this);
                    this.starmapData = outData;
                }
            }
            
            refreshMissions();
        }

        /// <summary>
        /// Reloads missions from scratch, keying each *.mission under missionPath by refName.
        /// refNames must be unique, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public void refreshMissions()
        {
            missionData.Clear();
            if (Directory.Exists(missionPath)) {
                List<MissionData> data = GameData.loadAll<MissionData>(missionPath, MissionData.extension);
                for (int i = 0; i < data.Count; i++) {
                    data[i].setCampaignPackage(this);
                    this.missionData.Add(data[i].refName, data[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list with the legacy techTree.json tree first, if present and non-empty,
        /// followed by every tree file in the techTrees folder.
        /// </summary>
        public void refreshTechTrees()
        {
            techTreeData.Clear();
            if (File.Exists(techTreeLegacyDataPath)) {
                // LEGACY METHOD
                List<Defective.JSON.JSONObject> load = GameData.load<TechTreeData>(techTreeLegacyDataPath);
                if (load.Count > 0) {
                    TechTreeData tt = new TechTreeData();
                    tt.parse(load[0]);
                    tt.setCampaignPackage(this);
                    this.techTreeData.Add(tt);
                }
            }
            
            if (Directory.Exists(techTreePath)) {
                List<TechTreeData> data = GameData.loadAll<TechTreeData>(techTreePath, GameData.extension);
                for (int i = 0; i < data.Count; i++) {
                    data[i].setCampaignPackage(this);
                    this.techTreeData.Add(data[i]);
                }
            }
        }

        /// <summary>
        /// Returns human-readable problems; an empty list means every check passed. The folder
        /// checks look at disk while the mission-count check looks at loaded missionData. A missing
        /// missions folder therefore yields two messages.
        /// </summary>
        public List<string> validate()
        {
            List<string> issues = new List<string>();

            // Campaign data.
            if (campaignData == null) {
                issues.Add("Missing 'main.campaign': Unable to load campaign data");
            }

            if (starmapData == null) {
                issues.Add("Missing 'stars.starmap': Unable to load starmap data");
            }

            if (Directory.Exists(missionPath)) {
                DirectoryInfo missions = new DirectoryInfo(missionPath);
                if (missions.GetFiles("*." + MissionData.extension, System.IO.SearchOption.AllDirectories).Length == 0) {
                    issues.Add("Missing *.mission files in 'missions' folder: Unable to load any mission data");
                }
            } else {
                issues.Add("Missing 'missions' folder: Unable to load any mission data");
            }

            if (missionData.Count == 0) {
                issues.Add("There are no missions in this campaign. Please create at least one mission.");
            }

            if (starmapData != null && starmapData.starSystems.Count == 0) {
                issues.Add("The starmap is empty. Please add at least one location to the starmap.");
            }

            if (campaignData != null && campaignData.displayName == "") {
                issues.Add("Please enter a name for this mission in the campaign editor.");
            }

            if (campaignData != null && campaignData.campaignId == "") {
                issues.Add("Please enter an internal name for this mission in the campaign editor.");
            }

            return issues;
        }

        /// <summary>
        /// Parses killallmain.mission only while the cached instance is null. Every call rebinds
        /// the shared instance to forCampaign, so its package is whichever caller asked last.
        /// </summary>
        public static MissionData getKillAllMission(CampaignPackage forCampaign)
        {
            if (killAllMission == null) {
                Paths paths = new Paths();
                Dictionary<string, string> campaignPaths = paths.getCampaignPaths(true);
                List<Defective.JSON.JSONObject> campaignData = GameData.load<MissionData>(System.IO.Path.Combine(campaignPaths["Stock campaigns"], "killallmain.mission"));
                if (campaignData.Count == 0) {
                    Debug.LogError("No data found in killallmain.mission");
                } else if (campaignData.Count > 1) {
                    Debug.LogError("Multiple items were found in killallmain.mission");
                } else {
                    MissionData outData = new MissionData();
                    outData.parse(campaignData[0]);
                    killAllMission = outData;
                }
            }
            killAllMission.setCampaignPackage(forCampaign);
            return killAllMission;
        }

        /// <summary>
        /// If no bundle was loaded, opens the asset file just long enough to read
        /// art/menuImage.png, then unloads it with Unload(false), which keeps the returned sprite
        /// alive. A bundle that was already loaded is left loaded. Returns null when the file,
        /// bundle or sprite is missing.
        /// </summary>
        public Sprite getCampaignImage()
        {
            Sprite returnImage = null;

            bool hadAssetLoaded = false;
            // Check if asset bundle already loaded
            if (assetBundle != null) {
                hadAssetLoaded = true;
            }

            // Make sure file exists and asset AssetBundle is not loaded
            if (!hadAssetLoaded && File.Exists(assetPath) && assetBundle == null) {
                // File does exist ... load it
                assetBundle = AssetBundle.LoadFromFile(assetPath);
            }
            if (assetBundle != null) {
                Sprite sprite = assetBundle.LoadAsset<Sprite>("art/menuImage.png");
                if (sprite != null) {
                    returnImage = sprite;
                    Debug.Log("Was not null");
                } else {
                    Debug.Log("Was null");
                }
            }
            if (!hadAssetLoaded && assetBundle != null) {
                assetBundle.Unload(false);
            }

            return returnImage;
        }

        /// <summary>
        /// Uses the same temporary-load pattern as getCampaignImage, for art/starmap.png.
        /// </summary>
        public Sprite getStarmapImage()
        {
            Sprite returnImage = null;

            bool hadAssetLoaded = false;
            // Check if asset bundle already loaded
            if (assetBundle != null) {
                hadAssetLoaded = true;
            }

            // Make sure file exists and asset AssetBundle is not loaded
            if (!hadAssetLoaded && File.Exists(assetPath) && assetBundle == null) {
                // File does exist ... load it
                assetBundle = AssetBundle.LoadFromFile(assetPath);
            }
            if(assetBundle != null) {
                Sprite sprite = assetBundle.LoadAsset<Sprite>("art/starmap.png");
                if (sprite != null) {
                    returnImage = sprite;
                }
            }
            if (!hadAssetLoaded && assetBundle != null) {
                assetBundle.Unload(false);
            }

            return returnImage;
        }

        /// <summary>
        /// Maps a game type to a fixed stock campaign id; Skirmish and UnitTestHub share the
        /// skirmish package. The indexer throws KeyNotFoundException if that stock campaign was not
        /// loaded. A game type with no case returns null.
        /// </summary>
        public static CampaignPackage getCampaignFromGameType(GameType gameType)
        {
            CampaignPackage cp = null;
            switch(gameType) {
                case GameType.Campaign: {
                    Debug.Log("Using default campaign");
                    cp = CampaignPackage.stockCampaigns["campaign/sectorAssault"];
                    break;
                }

                case GameType.Skirmish: {
                    cp = CampaignPackage.stockCampaigns["campaign/skirmish"];
                    break;
                }

                case GameType.UnitTestHub: {
                    cp = CampaignPackage.stockCampaigns["campaign/skirmish"];
                    break;
                }

                case GameType.ScenarioTest: {
                    cp = CampaignPackage.stockCampaigns["campaign/scenarioTest"];
                    break;
                }

                case GameType.TitleScreen: {
                    cp = CampaignPackage.stockCampaigns["campaign/titleScreen"];
                    break;
                }

                case GameType.UnitTestRandomMap: {
                    cp = CampaignPackage.stockCampaigns["campaign/unitTest"];
                    break;
                }
            }
            return cp;
        }
    }
}
