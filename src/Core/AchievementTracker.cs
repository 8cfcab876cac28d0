/*
 * Turns game events into platform achievements and stats for Epic Online Services and Steam. On
 * Awake it subscribes handlers to the supervisor's event hub, and it removes them in OnDestroy.
 * Each handler checks its own condition against the match state and calls UnlockAchievement or
 * IncrementAchievement, logging any exception to the console instead of letting it escape. Those
 * two calls forward only to a backend that has been marked logged in through OnEOSLogin or
 * OnSteamLogin. Steam stat increments only set a pending flag, and StoreStatsIfRequired writes
 * them at the end of a turn or when a post-mission report becomes available.
 */
using static JALNERO.Core.Campaign.ManagerController;
using JALNERO.Core.Starmap;
using JALNERO.Core.Events.Args;
using Steamworks;
using System.Linq;
using Steamworks.Data;
using JALNOTO.Platform;
using JALNERO.Core.Supervisor;
using System;
using JALNERO.Core.DFScript;
using System.Linq.Expressions;
using JALNERO.Console;

namespace JALNERO.Core
{
    public class AchievementTracker : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by GetInstance. It is public, so any code that assigns it replaces the
        /// instance GetInstance returns.
        /// </summary>
        public static AchievementTracker instance;

        /// <summary>
        /// Login flags that gate each backend. Each is set once and never cleared here, so repeated
        /// login calls after the first are ignored.
        /// </summary>
        private bool eosInitComplete = false;
        private bool steamInitComplete = false;

        private EOSAchievementManager eam;
        /// <summary>
        /// True when Steam stats were added but not yet stored. It is cleared only after
        /// SteamUserStats.StoreStats reports success, so a failed store is tried again on the next
        /// turn end or post-mission report.
        /// </summary>
        private bool steamSaveStatsRequired = false;

        /// <summary>
        /// Creates the tracker on first use. AddComponent runs Awake at once, so the event
        /// subscriptions exist by the time this returns. DontDestroyOnLoad keeps the object, and
        /// its subscriptions, across scene loads.
        /// </summary>
        public static AchievementTracker GetInstance()
        {
            if (instance == null)
            {
                var obj = new UnityEngine.GameObject("AchievementTracker");
                instance = obj.AddComponent<AchievementTracker>();
                UnityEngine.Object.DontDestroyOnLoad(obj);
            }

            return instance;
        }

        public void OnEOSLogin()
        {
            if (!eosInitComplete)
            {
                // The data-updated callback is registered before RefreshData so that the refresh
                // can reach EOSOnAchievementDataUpdated. OnDisable removes the callback again.
                eam = new EOSAchievementManager();
                eam.AddNotifyAchievementDataUpdated(EOSOnAchievementDataUpdated);
                eam.RefreshData();
                eosInitComplete = true;
            }
        }

        /// <summary>
        /// Steam needs no setup object here because the SteamUserStats calls are static. Login only
        /// opens the gate checked by IncrementAchievement and UnlockAchievement.
        /// </summary>
        public void OnSteamLogin()
        {
            if (!steamInitComplete)
            {
                steamInitComplete = true;
            }
        }

        /// <summary>
        /// Only logs how many achievement definitions EOS reports after a data update.
        /// </summary>
        private void EOSOnAchievementDataUpdated()
        {
            UnityEngine.Debug.Log($"Achievement definitions: {eam.GetAchievementDefinitionCount()}");
        }

        private void OnEnable()
        {
        }

        /// <summary>
        /// eam exists only after OnEOSLogin, so the removal is guarded by the same flag that marks
        /// it as created.
        /// </summary>
        private void OnDisable()
        {
            if (eosInitComplete)
            {
                eam.RemoveNotifyAchievementDataUpdated(EOSOnAchievementDataUpdated);
            }
        }

        /// <summary>
        /// The handlers stay attached until OnDestroy. Every subscription added here needs a
        /// matching removal there, or the event hub keeps a reference to this component and goes on
        /// invoking its handler.
        /// </summary>
        public void Awake()
        {
            // subscribe to event service
            Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange += CampaignConditionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange += MissionConditionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += ShipDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.TurretDestroyed += TurretDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.RankChange += RankChangeHandler;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += TurnProcessingCompleteHandler;
            Service<SupervisorService>.GetInstance().events.ShipyardBuildComplete += ShipyardBuildCompleteHandler;
            Service<SupervisorService>.GetInstance().events.ShipRefit += ShipRefitHandler;
            Service<SupervisorService>.GetInstance().events.LoadoutSave += LoadoutSaveHandler;
            Service<SupervisorService>.GetInstance().events.ReverseEngineerUpdate += ReverseEngineerUpdate;
            Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable += PostMissionReportHandler;
            Service<SupervisorService>.GetInstance().events.MissionStateChange += MissionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += ShipChangeFactionHandler;
        }

        /// <summary>
        /// Mirrors the subscriptions in Awake one for one.
        /// </summary>
        public void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.CampaignConditionStateChange -= CampaignConditionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.MissionConditionStateChange -= MissionConditionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= ShipDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.TurretDestroyed -= TurretDestroyedHandler;
            Service<SupervisorService>.GetInstance().events.RankChange -= RankChangeHandler;
            Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= TurnProcessingCompleteHandler;
            Service<SupervisorService>.GetInstance().events.ShipyardBuildComplete -= ShipyardBuildCompleteHandler;
            Service<SupervisorService>.GetInstance().events.ShipRefit -= ShipRefitHandler;
            Service<SupervisorService>.GetInstance().events.LoadoutSave -= LoadoutSaveHandler;
            Service<SupervisorService>.GetInstance().events.ReverseEngineerUpdate -= ReverseEngineerUpdate;
            Service<SupervisorService>.GetInstance().events.PostMissionReportAvailable -= PostMissionReportHandler;
            Service<SupervisorService>.GetInstance().events.MissionStateChange -= MissionStateChangeHandler;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= ShipChangeFactionHandler;            
        }

        /// <summary>
        /// Post-mission reports are one of the two points at which pending Steam stats get stored.
        /// </summary>
        private void PostMissionReportHandler(object sender, PostMissionArgs e)
        {
            StoreStatsIfRequired();            
        }

        /// <summary>
        /// Writes pending Steam stats. It is public so other code can force a store, and with
        /// nothing pending it makes no Steam call.
        /// </summary>
        public void StoreStatsIfRequired()
        {
            if (steamSaveStatsRequired)
            {
                if (SteamUserStats.StoreStats())
                {
                    steamSaveStatsRequired = false;
                }
            }
        }

        /// <summary>
        /// Grants the loadout-editing achievement only when a ManagerController exists in the scene
        /// and is not in guided mode. If no controller is found, nothing happens.
        /// </summary>
        private void LoadoutSaveHandler(object sender, GameEventArgsLoadout e)
        {
            try
            {
                var mc = UnityEngine.Object.FindFirstObjectByType<JALNERO.Core.Campaign.ManagerController>();
                if (mc != null && !mc.InGuidedMode())
                {
                    UnlockAchievement("achvEditLoadout");
                }
            }                                          
            catch( Exception ex )
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
            
        }

        private void ReverseEngineerUpdate(object sender, GameEventArgsTechLevelData e)
        {
            try
            {
                // Unlocks once the tech level's reverse-engineering progress reaches the ship's
                // required count. For example, progress 3 against 3 times unlocks, while 2 against
                // 3 does not.
                if (e.techLevelData.reverseEngineeringProgress >= e.shipData.reverseEngineeringTimes)
                {
                    UnlockAchievement("achvReverseEngineer");
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }

        }

        private void ShipRefitHandler(object sender, GameEventArgsShipStock e)
        {
            try
            {
                // Every refit event unlocks this, with no check on faction or ship.
                UnlockAchievement("achvChangeLoadout");
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void ShipyardBuildCompleteHandler(object sender, GameEventBuildArgs e)
        {
            try
            {
                // Counts every station finished by the local player's faction, one per build
                // event.
                if (e.ship.getGameData<JALNERO.Core.Data.Ship.ShipData>().isStation && e.ship.getFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                {
                    IncrementAchievement("numStationBuilt");
                }

                // Repeats the station test and adds a size test: the location network of the
                // ship's faction at the ship's location must hold at least 20 items. With 19 items
                // the build is only counted; with 20 it is counted and the achievement unlocks.
                if (e.ship.getGameData<JALNERO.Core.Data.Ship.ShipData>().isStation && e.ship.getFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction
                        && Service<SupervisorService>.GetInstance().match.state.starMap.networkManager.GetLocationNetwork(e.ship.getFaction(), e.ship.getLocation()).allItems.Count >= 20)
                {
                    UnlockAchievement("achvBuildNetworkStations1");
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }            
        }

        /// <summary>
        /// Runs once per finished turn. It first stores pending Steam stats and then checks the
        /// local player's networks.
        /// </summary>
        private void TurnProcessingCompleteHandler(object sender, GameEventArgs e)
        {
            try
            {
                StoreStatsIfRequired();

                // Looks up the cached network list for the local player's faction.
                var networks = Service<SupervisorService>.GetInstance().match.state.starMap.networkManager.cachedNetworks[Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction];
                for (int i = 0; i < networks.Count; i++)
                {
                    // Every network with a total supply of at least 20 triggers the unlock.
                    // Several qualifying networks therefore call UnlockAchievement several times
                    // in one turn, and they call it again on later turns.
                    if (networks[i].GetTotalSupply() >= 20)
                    {
                        UnlockAchievement("achvBuildNetworkPower1");
                    }
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }            
        }

        private void ShipChangeFactionHandler(object sender, GameEventArgsChangeFaction e)
        {
            try
            {
                // All three tests must pass: the change is a capture, the ship's stock now belongs
                // to the local faction, and the prefab path matches exactly. Any other prefab, or
                // a transfer that is not a capture, is ignored.
                if (e.captured && e.ops.databaseShip.shipStock.getFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction && e.ops.databaseShip.shipData.getPrefabName() == "Prefabs/Units/Ships/bgHeavyCruiser")
                {
                    UnlockAchievement("achvCaptureOrca");
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void RankChangeHandler(object sender, GameEventArgsShipStock e)
        {
            try
            {
                // Only the exact rank indexes 4, 7 and 10 unlock, one tier each. A change to any
                // other rank unlocks nothing.
                if (e.source.veterancyData.rankIndex == 4)
                {
                    UnlockAchievement("achvVeteran1");
                }
                else if (e.source.veterancyData.rankIndex == 7)
                {
                    UnlockAchievement("achvVeteran2");
                }
                else if (e.source.veterancyData.rankIndex == 10)
                {
                    UnlockAchievement("achvVeteran3");
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void ShipDestroyedHandler(object sender, GameEventArgsOps e)
        {
            try
            {
                // Credit is decided by comparing the damage log's GetMostDamagingFaction result
                // with the local faction.
                if (e.source.databaseShip.shipStock.damageLog.GetMostDamagingFaction() == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction)
                {
                    // Only cruisers and frigates are counted, each in its own stat. Other weight
                    // classes are ignored.
                    if (e.source.databaseShip.shipStock.getGameData<JALNERO.Core.Data.Ship.ShipData>().weightClass == WeightClass.Cruiser)
                    {
                        IncrementAchievement("numCruisersKilled");
                    }
                    else if (e.source.databaseShip.shipStock.getGameData<JALNERO.Core.Data.Ship.ShipData>().weightClass == WeightClass.Frigate)
                    {
                        IncrementAchievement("numFrigatesKilled");
                    }
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void TurretDestroyedHandler(object sender, GameEventArgsOps e)
        {
            try
            {
                // Counts when the local faction is among the enemies of the turret's owning
                // faction. It does not check which faction actually destroyed the turret.
                if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getEnemies(e.source.databaseShip.shipStock.getFaction()).Contains(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction))
                {
                    IncrementAchievement("numTurretsDestroyed");
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void MissionStateChangeHandler(object sender, MissionArgs e)
        {
            try
            {
                // Both mission checks run only when the mission has reached the Complete state.
                if (e.mission.missionState == ConditionCompletionState.Complete)
                {
                    if (e.mission.missionData.refName == "missions/storymission004.mission")
                    {
                        // The objective key selects one objective, and only the first of its
                        // target ships is examined.
                        var ships = e.mission.objectives["c4c59a46-7f89-4c27-9ac9-a56b12539650"].getTargetShips();
                        // The Count test skips an empty target list before First() is reached. A
                        // hull fraction of 0.6 unlocks; 0.4 does not.
                        if (ships.Count > 0 && ships.First().getHullAsFraction() >= 0.5f)
                        {
                            UnlockAchievement("achvCompleteMission4StationHealth");
                        }
                    }

                    if (e.mission.missionData.refName == "missions/storymission003.mission")
                    {
                        // All four objectives must be Complete. If any one is not, nothing
                        // unlocks.
                        if (e.mission.objectives["a0cd9ec6-16fa-4458-9812-c8d18b15b057"].getConditionCompletionState() == ConditionCompletionState.Complete &&
                            e.mission.objectives["85d808e0-b53d-46eb-9e29-9ad45ccb5539"].getConditionCompletionState() == ConditionCompletionState.Complete &&
                            e.mission.objectives["a5b008bd-b2bc-4a20-906b-3f69b518425e"].getConditionCompletionState() == ConditionCompletionState.Complete &&
                            e.mission.objectives["8d4152ae-ba2b-4b46-82e0-88e0203421a4"].getConditionCompletionState() == ConditionCompletionState.Complete)
                        {
                            UnlockAchievement("achvMission3RescueAll4");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        private void MissionConditionStateChangeHandler(object sender, MissionConditionArgs e)
        {
        }

        private void CampaignConditionStateChangeHandler(object sender, CampaignConditionArgs e)
        {
            try
            {

                // Campaign achievements fire only for a condition that is Complete. The switch
                // maps specific condition reference names to achievements and ignores every other
                // name.
                if (e.campaignCondition.getConditionCompletionState() == ConditionCompletionState.Complete)
                {
                    switch (e.campaignCondition.getRefName())
                    {
                        case "fc72459d-574d-41ac-97a2-2d4e92e7a056":
                            UnlockAchievement("achvCompletePrelude");
                            break;
                        case "9366872a-ba1e-4c2c-bcb3-f2a18fad93e6":
                            UnlockAchievement("achvCompleteC1Mission1");
                            break;
                        case "242df5a5-ec50-40a3-a016-8097c842b2fe":
                            UnlockAchievement("achvCompleteC1Mission2");
                            break;
                        case "3380699c-05ff-4d1e-802f-7fa932758203":
                            UnlockAchievement("achvCompleteC1Mission3");
                            break;
                        case "93a9e065-3cc7-4439-a773-852ec3bfcf89":
                            UnlockAchievement("achvCompleteC1Mission4");
                            break;
                        case "601d91fe-74f6-4de1-9078-6ad355a92cbf":
                            UnlockAchievement("achvCompleteC1Mission5");
                            break;
                        case "124873b6-2a04-40f1-ac07-13d50bef5c41":
                            UnlockAchievement("achvCompleteC1Mission6");
                            break;
                        case "de24a031-c48d-45e3-9b1e-5bcee3763db8":
                            UnlockAchievement("achvCompleteC1Mission7");
                            break;
                        case "35c2233d-7ce5-48dc-9dcd-0a0a9ad76d70":
                            UnlockAchievement("achvCompleteC1Mission8");
                            break;
                        case "ec0ec929-ad7a-4f33-b72d-b99a3671bfde":
                            UnlockAchievement("achvCompleteC1Mission9");
                            break;
                        case "24ef9298-0ec6-4ba5-9991-792bfa53fe1e":
                            UnlockAchievement("achvCompleteC1Mission10");
                            break;
                        case "dac3c3cf-9a6b-4564-b23b-d28200d4647d":
                            UnlockAchievement("achvCompleteC1Mission11");
                            break;
                        case "5ecc2684-2090-453d-9d3d-7d5b69e53115":
                            UnlockAchievement("achvCompleteC1Mission12");
                            break;
                        case "f41886e5-b4b2-42c8-a82f-e040af121849":
                            UnlockAchievement("achvCompleteC1Mission13");
                            break;
                        case "4560fc91-e0a7-4522-bcc8-1a751f83910a":
                            // This condition unlocks two achievements together.
                            UnlockAchievement("achvCompleteC1Mission14");
                            UnlockAchievement("achvCompleteC1");
                            break;
                        case "974c35a4-d6c5-4567-8603-2f136d50742a":
                            // Difficulty chooses the tier. Approximately 1 unlocks only the first
                            // achievement, and anything above 1.1, such as 1.5, unlocks both.
                            // Values below 1, or values above 1 but not above 1.1 such as 1.05,
                            // unlock neither.
                            if (UnityEngine.Mathf.Approximately(Service<SupervisorService>.GetInstance().match.state.gameOptions.difficulty, 1))
                            {
                                UnlockAchievement("achvCompleteSANormal");
                            }
                            else if (Service<SupervisorService>.GetInstance().match.state.gameOptions.difficulty > 1.1f)
                            {
                                UnlockAchievement("achvCompleteSANormal");
                                UnlockAchievement("achvCompleteSAHard");
                            }

                            break;
                    }
                }
            }                                                                      
            catch (Exception ex)
            {
                Service<ConsoleController>.GetInstance().logException("Achievement exception", ex); ;
            }
        }

        /// <summary>
        /// Adds 1 to the named stat on each logged-in backend. The name is passed through
        /// unchanged, so it must match the stat identifier on every platform.
        /// </summary>
        public void IncrementAchievement(string achievementName)
        {
            if (eosInitComplete)
            {
                eam.AddStat(achievementName, 1);
            }
            if (steamInitComplete)
            {
                var achievements = SteamUserStats.Achievements.ToList();

                // The Steam increment is not written until StoreStatsIfRequired stores it, so the
                // flag set below is what gets it saved.
                SteamUserStats.AddStat(achievementName, 1);

                steamSaveStatsRequired = true;
            }

            // Editor runs also log each increment, whichever backends are active.
            if (UnityEngine.Application.isEditor)
            {
                UnityEngine.Debug.Log($"CHEEVO: Increment stat: <color=yellow>{achievementName}</color>");
            }
        }

        /// <summary>
        /// Unlocks the named achievement on each logged-in backend.
        /// </summary>
        public void UnlockAchievement(string achievementName)
        {
            if (eosInitComplete)
            {
                eam.UnlockAchievementManually(achievementName);
            }
            if (steamInitComplete)
            {
                var achievements = SteamUserStats.Achievements.ToList();
                // Steam is matched by identifier across its full achievement list. A name with no
                // match triggers nothing and reports no error.
                for (var n = 0; n < achievements.Count; n++)
                {
                    if (achievements[n].Identifier == achievementName)
                    {
                        achievements[n].Trigger();
                    }
                }
            }

            if (UnityEngine.Application.isEditor)            
            {
                UnityEngine.Debug.Log($"CHEEVO: Award: <color=green>{achievementName}</color>");
            }
        }
    }

}
