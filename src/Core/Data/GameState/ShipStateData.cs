/*
 * Holds the saved per-instance state of one ship: its current hull and ore, standing orders, owner
 * faction, position, build order, and per-port turret and module state. Nested GameData records
 * group the tactical runtime state: hangar, formation, helm, hull, docking, boarding, AI, jump and
 * auto-destruct. Many string fields marked "reference" point at other records by a stored string
 * instead of holding the object. Nearly every sub-record and list is created up front, so a new
 * record can be walked without null checks. The exceptions are weaponCollisionCheckStateData and
 * HullStateData.ad, which start null.
 */
using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Tactical.Ship.AI;


namespace JALNERO.Core.Data.GameState
{
    [System.Serializable]
    [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
    public class ShipStateData : GameData
    {
        public string refName = "";
        /// <summary>
        /// Stored as a string, unlike commandDockingShipType below, which holds a ShipData object
        /// directly.
        /// </summary>
        public string shipData = "";// reference
        public string arrivedFrom = ""; // reference

        public string squadronGuid = "";
        public float hull;
        public float minhull;
        public float ore;
        public bool jumpQueued;
        public bool temporary;
        public bool missionTemporary;
        public CommandDockingModes commandDockingMode;
        /// <summary>
        /// Defaults to true, so a new record allows keeping a docked ship unless the flag is
        /// cleared.
        /// </summary>
        public bool commandDockingAllowKeep = true;
        public ShipData commandDockingShipType;
        public string commandDockingItemGroup = "";
        public string commandDockingAddToItemGroup = "";
        public float commandDockingTime;
        public PassiveTargetAcquisitionRange passiveTargetAcquisitionRange;
        public float passiveTargetAcquisitionRangeCustomValue;
        public CommandMovementOverride movementOverride;
        /// <summary>
        /// A new record starts with hangar launches held, not released.
        /// </summary>
        public HangarLaunchMode hangarLaunchMode = HangarLaunchMode.Hold;
        public string location = "";
        public WeaponBehaviours AIWeaponBehaviour;
        public AttackRangeMode AIAttackRangeMode;
        /// <summary>
        /// Both levels start at 1, not 0, so a freshly created ship already counts as level one.
        /// </summary>
        public int upgradeLevel = 1;
        public int reactorLevel = 1;
        public int factionId;
        /// <summary>
        /// Position and rotation are both plain Vector3 values; rotation is not stored as a
        /// Quaternion.
        /// </summary>
        public Vector3 position = Vector3.zero;
        public Vector3 rotation = Vector3.zero;
        public string specificName = "";
        public StockItemStatus status;
        public float xp;
        /// <summary>
        /// Built with two empty strings and two nulls so the field is never null on a new record;
        /// ShipyardStateData repeats this field and the two counts below.
        /// </summary>
        public StockBuildOrder stockBuildOrder = new StockBuildOrder("", "", null, null);
        /// <summary>
        /// The current count and the initial count are stored separately, so both values survive a
        /// save.
        /// </summary>
        public int stockBuildOrderCount;
        public int stockBuildOrderInitialCount;
        public bool isDemoItem;
        public string fleetGuid = "";
        public bool allowNewOrders = true;
        public string loadoutRefName = "";

        public bool destroyed;
        public bool hasBeenCaptured;
        public bool showHudSprite = true;

        public string uiLabel = "";

        /// <summary>
        /// One entry per occupied port; each entry finds its port through its own portNumber rather
        /// than its position in the list.
        /// </summary>
        public List<ShipTurretStateData> shipTurretStateData = new List<ShipTurretStateData>();
        public List<ShipModuleStateData> shipModuleStateData = new List<ShipModuleStateData>();

        [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
        public class ShipTurretStateData : GameData
        {
            public string turretData = "";
            /// <summary>
            /// -1 lies outside the 0-based port range, so an entry whose port was never set can be
            /// told apart from port 0.
            /// </summary>
            public int portNumber = -1; // 0-based array
            public float hull;
        }

        [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
        public class ShipModuleStateData : GameData
        {
            public string moduleData = "";
            public int portNumber = -1; // 0-based array
            public bool activating = false;
            public float activateTime = 0;
            public float chargeStartTime;
        }

        [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
        public class HangarAssignmentStateData : GameData
        {
            /// <summary>
            /// Holds only reference strings for ships assigned to the hangar; the full
            /// launched-ship states live in HangarStateData.hangarGroupAll.
            /// </summary>
            public List<string> shipData = new List<string>();// reference
        }

        public HangarAssignmentStateData hangarAssignmentStateData = new HangarAssignmentStateData();

        /// <summary>
        /// This arrivedFrom and the movementOverride further down are separate fields from the
        /// outer ones with the same names; writing one does not change the other.
        /// </summary>
        [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
        public class ShipTacticalStateData : GameData
        {
            public bool preDestroyComplete;
            public bool isInDisplayMode;

            public string launchedFrom = "";
            public string arrivedFrom = "";
            public string jumpsTo = "";

            public List<DamageLogItemData> damageLogItemData = new List<DamageLogItemData>();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class DamageLogItemData : GameData
            {
                public string shipRefName = "";// reference
                public float damageDealt;
            }

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class HangarStateData : GameData
            {
                public float hangarLastLaunch;

                /// <summary>
                /// hangarGroupAll holds complete ShipStateData records, so ship states can nest
                /// inside one another. The launched, docked and queue lists hold only reference
                /// strings.
                /// </summary>
                public List<ShipStateData> hangarGroupAll = new List<ShipStateData>();
                public List<string> hangarGroupLaunched = new List<string>();// reference
                public List<string> hangarGroupDocked = new List<string>();// reference
                public List<string> hangerLaunchQueue = new List<string>();// reference
            }

            public HangarStateData hangarStateData = new HangarStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class FormationNodeStateData : GameData
            {
                [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
                public class FormationStateData : GameData
                {
                    public FormationShapes shape;
                    public List<string> ships = new List<string>();// reference
                    public string owner = "";// reference
                    /// <summary>
                    /// Defaults to the Formation type unless set otherwise.
                    /// </summary>
                    public Tactical.Ship.Formations.FormationType formationType = Tactical.Ship.Formations.FormationType.Formation;
                }

                public string assignedSquadron = "";// reference
                public string assignedFormation = "";// reference
                public string assignedFormationGroup = "";// reference

                /// <summary>
                /// All three formation records are created up front, so squadron, formation and
                /// group can each be read before any assignment is made.
                /// </summary>
                public FormationStateData mySquadron = new FormationStateData();
                public FormationStateData myFormation = new FormationStateData();
                public FormationStateData myFormationGroup = new FormationStateData();
            }

            public FormationNodeStateData formationNodeStateData = new FormationNodeStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class ShipControlStateData : GameData
            {
                public float helmSpeed;
                public float helmSpeedNormalised;
                public float angleToMarker;
                public float rotationRate;
                public Vector3 targetMotionVector = Vector3.zero;
                public Vector3 movementRateVector = Vector3.zero;
                public float movementRate;
                public float lastDistanceMoved;
            }

            public ShipControlStateData shipControlStateData = new ShipControlStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class HullStateData : GameData
            {
                public bool showDamage = true;
                public bool markedForDeath;
                public bool hasExploded;
                public bool preDestroyComplete;
                /// <summary>
                /// Left null, unlike the other sub-records; AutoDestructStateData is declared
                /// further down in the same enclosing class.
                /// </summary>
                public AutoDestructStateData ad;
                public float destroyAt;
            }

            public HullStateData hullStateData = new HullStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class SurfaceDockStateData : GameData
            {
                [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
                public class SurfaceDockPointStateData : GameData
                {
                    public bool fxOn;
                    public string inUseBy = "";// reference
                    public List<string> queuedUsers = new List<string>();// reference
                }

                public List<SurfaceDockPointStateData> surfaceDockPointStateData = new List<SurfaceDockPointStateData>();
            }

            public SurfaceDockStateData surfaceDockStateData = new SurfaceDockStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class MarinesStateData : GameData
            {
                /// <summary>
                /// Boarding tickets start at 100 on a new record.
                /// </summary>
                public int tickets = 100;
                public int friendlyForce;
                public int opposingForce;
                public int opposingFaction;
                public float nonCaptureDockingStarted;
            }

            public MarinesStateData marinesStateData = new MarinesStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class BankStateData : GameData
            {
                public float bankAmount;
                public float bankRate;
            }

            public BankStateData bankStateData = new BankStateData();

            public CommandMovementOverride movementOverride;

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class AIStateData : GameData
            {

                [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
                public class AIStateStateData : GameData
                {
                    public Job job;
                    public AttackActions attackAction;
                    public MoveActions moveAction;
                    /// <summary>
                    /// Starts as Unset, so no manoeuvre override is present until one is written.
                    /// </summary>
                    public ManeouverBehaviours maneouverBehaviourOverride = ManeouverBehaviours.Unset;

                    public string activeGoal = "";
                    /// <summary>
                    /// Avoidance is on by default.
                    /// </summary>
                    public bool avoidance = true;
                }

                public AIStateStateData aiState = new AIStateStateData();

                public WeaponBehaviours AIWeaponBehaviour;
            }

            public AIStateData aiStateData = new AIStateData();

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class JumpControllerStateData : GameData
            {
                public string jumpingTo = "";
                public bool jumpOutConfirmed;
                public bool jumpInConfirmed;
                public float jumpStartTime;
                public float jumpEndTime;
                public float jumpRate;
                /// <summary>
                /// The current and previous jump offsets are kept side by side, so both are saved.
                /// </summary>
                public float jumpOffset;
                public float oldJumpOffset;
            }

            public JumpControllerStateData jumpControllerStateData = new JumpControllerStateData();

            public class WeaponCollisionCheckStateData : GameData
            {
                public WeaponData weaponData;
                public Modifier modifier;
                public ScaleTurret turretScale;
                public int turretLevel;
                public Faction owner;
                public string ops;// reference
                public string firedBy; // reference
                public bool poolMode;
            }

            /// <summary>
            /// Not initialised, so it stays null until assigned. Unlike most fields here, it holds
            /// object references: WeaponData, Modifier, Faction and ScaleTurret.
            /// </summary>
            public WeaponCollisionCheckStateData weaponCollisionCheckStateData;

            [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
            public class AutoDestructStateData : GameData
            {
                public string ops = "";// reference
                public float lifespan;
                public float start;
                public float end;
                public bool poolMode;
                public float distance;
                /// <summary>
                /// Starts at zero; it records where the object was when the auto-destruct began.
                /// </summary>
                public Vector3 positionAtStart = Vector3.zero;
            }
        }

        public ShipTacticalStateData tacticalStateData = new ShipTacticalStateData();
        /// <summary>
        /// Created eagerly like tacticalStateData, so shipyard fields can be read on any new
        /// record.
        /// </summary>
        public ShipyardStateData shipyardStateData = new ShipyardStateData();
    }

    /// <summary>
    /// Declared at namespace level rather than nested. It repeats the build-order trio and
    /// factionId of ShipStateData, and adds a rally point string.
    /// </summary>
    [JSONOutputSkip("prefabName", "displayName", "tradeCost")]
    public class ShipyardStateData : GameData
    {
        public StockBuildOrder stockBuildOrder = new StockBuildOrder("", "", null, null);
        public int stockBuildOrderCount;
        public int stockBuildOrderInitialCount;
        public string rallyPoint = "";
        public int factionId;
    }
}
