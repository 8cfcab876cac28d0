/*
 * Holds one whole game state as a tree of plain data classes rooted at StateData; every class
 * derives from GameData and has public fields but no methods. Each top-level field owns one area
 * of the game, and each area nests its own state classes. Most lists and sub-objects are created
 * by their field initializers, so a new StateData is already a complete, empty tree. Ships, parts,
 * objectives, conditions and commands are referred to by strings or integer faction ids, never by
 * object references.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Attributes;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.Ship.Formations;
using static JALNERO.Core.Tactical.TacticalAI.Orders;


namespace JALNERO.Core.Data.GameState
{
    /// <summary>
    /// The root lists only prefabName and tradeCost for JSONOutputSkip. The nested classes that
    /// carry the attribute also list displayName.
    /// </summary>
    [JSONOutputSkip(new string[] { "prefabName", "tradeCost" })]
    public class StateData : GameData
    {
        // Neither field has an initializer, so a new state starts with gameType at its enum's zero
        // value and turn at 0.
        public GameType gameType;
        public int turn;
        public string campaignId = "";
        public TechStateData techData = new TechStateData();
        public FactionStateDataCollection factionData = new FactionStateDataCollection();
        public StarFleetStateData starFleetStateData = new StarFleetStateData();
        public StarmapData starmapData = new StarmapData();
        public TurnStateData turnData = new TurnStateData();
        public NotificationStateData notificationData = new NotificationStateData();
        public LoadoutStateData loadoutData = new LoadoutStateData();
        public CampaignStateData campaignStateData = new CampaignStateData();
        // Unlike gameType, the mode has an explicit default (Manager) instead of the enum's zero
        // value.
        public SupervisorService.GameMode gameMode = SupervisorService.GameMode.Manager;
        public TacticalStateData tacticalStateData = new TacticalStateData();
        public ManagerStateData managerStateData = new ManagerStateData();
        public GameOptions gameOptions = new GameOptions();
        public MiscGameStateData miscGameStateData = new MiscGameStateData();

        // Because it is static, the value belongs to the type and not to any saved game. It is not
        // one of the per-instance fields that make up the state.
        public static string extension = "save";

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class CampaignStateData : GameData
        {
            // These four string lists match, by name and type, the objective and trigger lists in
            // MissionStateData, so campaign and mission progress are stored in the same shape.
            public List<string> activeObjectives = new List<string>();
            public List<string> activeTriggers = new List<string>();
            public List<string> mustCompleteObjectives = new List<string>();
            public List<string> mustNotFailObjectives = new List<string>();
            public List<CampaignConditionStateData> campaignConditionStateData = new List<CampaignConditionStateData>();
            // The threat level starts at 1, not 0, and no bounds are enforced here.
            public int threatLevel = 1;

            // This class has no JSONOutputSkip attribute. Its fields are otherwise the same as
            // MissionConditionStateData.
            public class CampaignConditionStateData : GameData
            {
                public string conditionRefName = "";
                /// <summary>
                /// Nothing here ties the length of the string list to the float list. Any pairing
                /// between entries is left to whatever code fills them.
                /// </summary>
                public List<string> stateDataStr = new List<string>();
                public List<float> stateDataFloat = new List<float>();
            }
        }

        public class ManagerStateData : GameData
        {
            public List<DFScriptController.CommandData> activeCampaignMessages = new List<DFScriptController.CommandData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TacticalStateData : GameData
        {
            // This field holds a second StateData and has no initializer. It has to start null:
            // every new StateData builds a new TacticalStateData, so creating a StateData here
            // would recurse without end.
            public StateData restartState;
            // This battle clock is separate from MissionStateData.missionTime, and nothing here
            // keeps the two equal.
            public float mapTime;
            public string missionId = "";
            public MissionStateData missionStateData = new MissionStateData();
            public string location = "";
            public List<string> startingShips = new List<string>();
            public OrdersDirectorStateData ordersDirectorStateData = new OrdersDirectorStateData();
            public GoalCollectionStateData goalCollectionStateData = new GoalCollectionStateData();
            public List<SelectionGroupStateData> selectionGroupStateData = new List<SelectionGroupStateData>();
            public CameraStateData cameraStateData = new CameraStateData();
            public List<BuildManagerStateData> buildManagerStateData = new List<BuildManagerStateData>();

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class OrdersDirectorStateData : GameData
            {
                public List<JobQueueItemStateData> jobQueueItemStateData = new List<JobQueueItemStateData>();

                // This class carries no JSONOutputSkip attribute. The same type is also used for
                // each mission item group's standingOrder.
                public class JobQueueItemStateData : GameData
                {
                    public List<string> targetOps = new List<string>();
                    public List<string> targettedParts = new List<string>();
                    public Vector3 targetPosition = Vector3.zero;
                    public Vector3 targetDirection = Vector3.zero;
                    /// <summary>
                    /// Rotations start at Quaternion.identity because Unity's default Quaternion is
                    /// all zeros, which is not a usable rotation.
                    /// </summary>
                    public Quaternion targetRotation = Quaternion.identity;
                    public FormationType formationType = FormationType.Formation;
                    public string formation = "";
                    public string jumpDestination = "";
                    public float targetPositionRadius = 0f;
                    public bool avoidance = true;
                    /// <summary>
                    /// This field has no initializer, so it takes the enum's zero value.
                    /// GoalStateData instead sets its shape to FormationShapes.Unset explicitly.
                    /// </summary>
                    public FormationShapes formationShape;
                    public bool undeletable = false;
                    public bool isMissionOrder = false;
                    /// <summary>
                    /// Defaults to Unset, not the enum's zero value, unlike aiMoveAction and
                    /// aiAttackAction below.
                    /// </summary>
                    public ManeouverBehaviours maneouverBehaviourOverride = ManeouverBehaviours.Unset;
                    public MoveActions aiMoveAction;
                    public AttackActions aiAttackAction;
                    public string formationAwaitJob = "";
                    /// <summary>
                    /// Starts null, unlike most sub-objects in this file, so a fresh queue item has
                    /// no team data.
                    /// </summary>
                    public ActionTeamStateData actionTeamStateData = null;
                    public QueueMethod queueMethod;
                    public bool preemptExistingOrderForTheseShips;
                    public Job job;
                    /// <summary>
                    /// The active job is a full goal collection, the same type as
                    /// TacticalStateData.goalCollectionStateData. It starts null, so the nesting
                    /// stops unless something assigns it.
                    /// </summary>
                    public GoalCollectionStateData activeJob = null;
                    /// <summary>
                    /// Both flags start false, so a new queue item is neither dequeued nor active.
                    /// </summary>
                    public bool dequeued = false;
                    public bool isActive = false;

                    [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
                    public class ActionTeamStateData : GameData
                    {
                        public bool needLeader;
                        public List<string> members = new List<string>();
                        public string leader = "";
                    }
                }
            }

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class GoalCollectionStateData : GameData
            {
                // The counter starts at 0, and nothing here keeps it below the number of goals.
                public int nextGoalRoundRobin = 0;
                public List<GoalStateData> goals = new List<GoalStateData>();
            }

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class GoalStateData : GameData
            {
                public Vector3 targetPosition = Vector3.zero;
                public Quaternion targetRotation = Quaternion.identity;
                public float targetPositionRadius;
                // This field has no initializer, so it takes the enum's zero value. The other
                // rotation fields in this class have explicit defaults.
                public Goal.TargetRotationType targetRotationType;
                public FormationType targetFormationType = FormationType.Formation;
                public FormationShapes targetFormationShape = FormationShapes.Unset;
                // Ships are listed as strings, as in SelectionGroupStateData and
                // ActionTeamStateData.
                public List<string> assignedShips = new List<string>();
                public bool forceCompletion;
                public int singleTargetStartingFaction;
                public string singleTargetOps = "";
                public string targettedPart = "";
                // A new goal starts as valid (true). forceCompletion starts false.
                public bool valid = true;
                public string refName = "";
            }

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class SelectionGroupStateData : GameData
            {
                // The id is an int that starts at 0. Nothing in this class stops two groups from
                // sharing an id.
                public int id;
                public List<string> ships = new List<string>();
            }

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class MissionStateData : GameData
            {
                public float missionTime;
                // This field has no initializer, so a new mission state holds the enum's zero
                // value.
                public ConditionCompletionState missionState;
                public List<string> activeObjectives = new List<string>();
                public List<string> activeTriggers = new List<string>();
                public List<TimerStateData> timers = new List<TimerStateData>();
                public List<string> mustCompleteObjectives = new List<string>();
                public List<string> mustNotFailObjectives = new List<string>();
                public List<MissionItemGroupStateData> missionItemGroups = new List<MissionItemGroupStateData>();
                public List<MissionConditionStateData> missionConditionStateData = new List<MissionConditionStateData>();
                public List<ScheduledCommandStateData> scheduledCommands = new List<ScheduledCommandStateData>();
                public List<string> enterableWormholes = new List<string>();
                public List<DFScriptController.CommandData> activeMissionMessages = new List<DFScriptController.CommandData>();

                [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
                public class TimerStateData : GameData
                {
                    public string refName = "";
                    public bool active;
                    public bool activatedOnce;
                    // startedAt, timeLeft and the flags are separate fields. Nothing here keeps
                    // them consistent with each other.
                    public float startedAt;
                    public float timeLeft;
                    public bool finished;
                }

                [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
                public class ScheduledCommandStateData : GameData
                {
                    public string commandRefName = "";
                    public float startTime;
                }

                [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
                public class MissionItemGroupStateData : GameData
                {
                    public string refName = "";
                    public List<string> createdShips = new List<string>();
                    public bool weaponBehaviourOverridden;
                    public WeaponBehaviours weaponMode;
                    // Each group gets its own standing order. That order's activeJob and
                    // actionTeamStateData start null.
                    public OrdersDirectorStateData.JobQueueItemStateData standingOrder = new OrdersDirectorStateData.JobQueueItemStateData();
                    public float minHull;
                    public float minTurretHull;
                    public PassiveTargetAcquisitionRange passiveTargetAcquisitionRange;
                    // The custom range value starts at 0f, whatever passiveTargetAcquisitionRange
                    // is set to.
                    public float passiveTargetAcquisitionRangeCustomValue = 0f;
                }

                [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
                public class MissionConditionStateData : GameData
                {
                    public string conditionRefName = "";
                    public List<string> stateDataStr = new List<string>();
                    public List<float> stateDataFloat = new List<float>();
                }
            }

            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class CameraStateData : GameData
            {
                public List<string> targetObject = new List<string>();
                public Vector3 cameraFocusPosition = Vector3.zero;
                public Vector3 cameraFocusPointRotation = Vector3.zero;
                // With the defaults, the distance of 100 lies between the minimum of 10 and the
                // maximum of 1000. This class does not enforce min <= distance <= max, so loaded
                // values can break that ordering.
                public float cameraDistance = 100;
                public float minimumCameraDistance = 10;
                public float maximumCameraDistance = 1000;
                public bool moveOnWorldAxis = true;
                public bool isTravelling;
                public bool zoomCamera;
                // The field of view defaults to 60. No range is checked here.
                public float cameraFov = 60;
            }
            
            [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
            public class BuildManagerStateData : GameData
            {
                // The build queue has no initializer and starts null. The shipyard string starts
                // empty.
                public BuildQueueStateData buildQueue;
                public string shipyard = "";

                public class BuildQueueStateData : GameData
                {
                    public List<BuildQueueItemStateData> buildQueueItemStateData = new List<BuildQueueItemStateData>();
                    public string buildQueueFleet = "";

                    public class BuildQueueItemStateData : GameData
                    {
                        /// <summary>
                        /// The ship is named by a string, and loadoutData starts null. cashSpent
                        /// and buildCount start at zero.
                        /// </summary>
                        public string shipData;
                        public LoadoutData loadoutData;
                        public float cashSpent;
                        public int buildCount;
                    }
                }
            }
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TechStateData : GameData
        {
            // All four loot-drop flags start true.
            public bool lootDropHulls = true;
            public bool lootDropTurrets = true;
            public bool lootDropModules = true;
            public bool lootDropResources = true;
            // Entries are keyed by factionId. Nothing here prevents two entries for the same
            // faction.
            public List<TechFactionData> techFactionData = new List<TechFactionData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TechFactionData : GameData
        {
            public int factionId;
            public List<TechLevelData> levelData = new List<TechLevelData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TechLevelData : GameData
        {
            // Level and reverse-engineering progress are plain ints with no range checks.
            public int level;
            public int reverseEngineeringProgress;
            public string techPrefabName = "";
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class FactionStateDataCollection : GameData
        {
            public List<FactionStateData> factionStateData = new List<FactionStateData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class FactionStateData : GameData
        {
            // The resource fields are ints, and none of them has a range check here.
            public int factionId;
            public int funds;
            public int research;
            public int protomatter;
            // These three values default to 1.0. This class neither clamps nor validates them.
            public float aiMovementChance = 1.0f;
            public float aiStationBuildChance = 1.0f;
            public float aiShipBuildChance = 1.0f;
            // The default hangar launch mode is Hold, not the enum's zero value.
            public HangarLaunchMode defaultHangarLaunchMode = HangarLaunchMode.Hold;
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TechTreeStateData : GameData
        {
            // Unlocks are stored per item as a refName plus a boolean. An item starts locked
            // (false).
            public List<TechTreeItemStateData> techTreeItemData = new List<TechTreeItemStateData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TechTreeItemStateData : GameData
        {
            public string refName = "";
            public bool unlocked;
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class TurnStateData : GameData
        {
            // The move counter starts at 0.
            public int movesMade;
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class NotificationStateData : GameData
        {
            public List<NotificationData> notificationData = new List<NotificationData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class NotificationData : GameData
        {
            // The notification type and faction have no initializers. A new notification therefore
            // holds the enum's zero value and faction id 0.
            public NotificationController.NotificationType notificationType;
            public int factionId;
            public int turnCreated;
            // A notification starts with binned set to false.
            public bool binned = false;
            public string location = "";
            public string missionData = "";
            public string outputTitle = "";
            public string outputDesc = "";
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class StarFleetStateData : GameData
        {
            public List<StarFleetData> starFleetData = new List<StarFleetData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class LoadoutStateData : GameData
        {
            // The global loadout and default lists are repeated per faction in
            // FactionLoadoutStateData. Nothing here decides which list takes precedence.
            public List<LoadoutData> loadoutData = new List<LoadoutData>();
            public List<LoadoutDefaultData> loadoutDefaultData = new List<LoadoutDefaultData>();
            public List<FactionLoadoutStateData> factionLoadoutStateData = new List<FactionLoadoutStateData>();
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class LoadoutDefaultData : GameData
        {
            // The ship prefab name is linked to its loadout by refName, as strings only.
            public string shipPrefabName = "";
            public string loadoutRefName = "";
        }

        [JSONOutputSkip(new string[] { "prefabName", "displayName", "tradeCost" })]
        public class FactionLoadoutStateData : GameData
        {
            // This is keyed by factionId, like TechFactionData and FactionStateData. Uniqueness is
            // not enforced here.
            public int factionId;
            public List<LoadoutData> loadoutData = new List<LoadoutData>();
            public List<LoadoutDefaultData> loadoutDefaultData = new List<LoadoutDefaultData>();
        }
    }
}
