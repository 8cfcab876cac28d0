/*
 * Runs one campaign's scripted logic over the game state. The constructor turns the campaign data
 * into objective, trigger and command tables keyed by refName, and a CommandScheduler built on
 * this instance runs the commands. activateCampaign loads the package assets and subscribes to
 * condition-change events, startCampaign then switches on the conditions flagged active at start,
 * and deactivateCampaign undoes both. On each condition-change event the overall outcome is worked
 * out again from the must-complete and must-not-fail sets, and any change is announced through the
 * supervisor events. nodeDispatcher routes graph outputs to commands or conditions, and
 * exportStateData and importStateData save and restore the campaign's progress.
 */
using JALNERO.Core.Data;
using static JALNERO.Core.Data.DFScript.DFScriptController;
using JALNERO.Core.Data.GameState;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.DFScript.Campaigns.Conditions;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.UI.CampaignManager.Modals;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static JALNERO.Core.DFScript.Campaigns.CommandScheduler;
using static JALNERO.Core.VictoryConditionInfo;

namespace JALNERO.Core.DFScript.Campaigns
{
    /// <summary>
    /// Implements IGameState&lt;CampaignStateData&gt; through exportStateData and importStateData,
    /// so the campaign's progress travels as that data type.
    /// </summary>
    public class Campaign : IGameState<CampaignStateData>
    {
        public State state;

        public CampaignData campaignData;
        public CampaignPackage campaignPackage;
        public CommandScheduler commandScheduler;
        /// <summary>
        /// Per-campaign cache of assets taken from the package's asset bundle by loadAsset, keyed
        /// by asset name only.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();
        
        /// <summary>
        /// Starts at 1, and changeThreatLevel keeps it within 1..campaignData.maxThreat;
        /// importStateData overwrites it with the saved value.
        /// </summary>
        public int threatLevel = 1;
        /// <summary>
        /// Overall outcome, written by checkCampaignState and setCampaignState; checkCampaignState
        /// acts only while this is Incomplete.
        /// </summary>
        public ConditionState campaignState;
        public VictoryCondition victoryCondition;

        /// <summary>
        /// All objectives by refName. The must-complete and must-not-fail tables below hold the
        /// same instances under the same keys, so they are subsets of this one.
        /// </summary>
        public Dictionary<string, ICampaignObjective> objectives;
        public Dictionary<string, ICampaignTrigger> triggers;

        public Dictionary<string, ICampaignObjective> mustCompleteObjectives;
        public Dictionary<string, ICampaignObjective> mustNotFailObjectives;

        public Dictionary<string, CommandData> campaignCommands;

        /// <summary>
        /// Each objective and trigger has its unspecified fields filled from the conditions pool
        /// before its factory builds it, so the factory sees the completed data. Dictionary.Add
        /// throws ArgumentException if two objectives, two triggers or two commands share a
        /// refName; an objective and a trigger may share one. The scheduler is created last, once
        /// all three tables exist.
        /// </summary>
        public Campaign(CampaignData campaignData, State state)
        {
            this.state = state;

            campaignPackage = campaignData.getCampaignPackage();

	        mustCompleteObjectives = new Dictionary<string, ICampaignObjective>();
            mustNotFailObjectives = new Dictionary<string, ICampaignObjective>();
            this.campaignData = campaignData;
		
            
            ObjectiveFactory objectiveFactory = new ObjectiveFactory();
            TriggerFactory triggerFactory = new TriggerFactory();

            objectives = new Dictionary<string, ICampaignObjective>();
            for(int i = 0; i < campaignData.objectives.Count; i++)
            {
                ConditionInfo.fillUnspecifiedFields(campaignData.objectives[i], campaignData.getConditionsPool());
                objectives.Add(campaignData.objectives[i].refName, objectiveFactory.getCampaignObjective(this, campaignData.objectives[i]));
            }

            triggers = new Dictionary<string, ICampaignTrigger>();
            for(int i = 0; i < campaignData.triggers.Count; i++)
            {
                ConditionInfo.fillUnspecifiedFields(campaignData.triggers[i], campaignData.getConditionsPool());
                triggers.Add(campaignData.triggers[i].refName, triggerFactory.getCampaignTrigger(this, campaignData.triggers[i]));
            }

            campaignCommands = new Dictionary<string, CommandData>();
            for (int i = 0; i < campaignData.commands.Count; i++)
            {
                campaignCommands.Add(campaignData.commands[i].refName, campaignData.commands[i]);
            }

            commandScheduler = new CommandScheduler(this);
            
		}

        /// <summary>
        /// Returns default(T) when the package has no asset bundle or the name is empty. A cache
        /// hit is cast straight to T, so a name must be requested with a compatible type or the
        /// cast throws InvalidCastException. Only non-null loads are cached, so a name missing from
        /// the bundle is looked up again on every call.
        /// </summary>
        public T loadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            if (campaignData.getCampaignPackage().assetBundle != null && assetName != "")
            {
                if (loadedAssets.ContainsKey(assetName))
                {
                    return (T)loadedAssets[assetName];
                }

                T loadedAsset = campaignData.getCampaignPackage().assetBundle.LoadAsset<T>(assetName);
                if (loadedAsset != null)
                    loadedAssets.Add(assetName, loadedAsset);
                return loadedAsset;
            }
            return default(T);
        }

        /// <summary>
        /// Looks only at active objectives whose condition is a CompleteMissionCondition. For each
        /// one, the mission parameter's name is resolved against the conditions pool, its value is
        /// found as a mission in the package, and that mission's refName is compared with the given
        /// mission's. The first match returns true; an objective whose parameter name resolves to
        /// null is skipped.
        /// </summary>
        public bool isCampaignObjectiveMission(Missions.Mission mission)
        {
            foreach (KeyValuePair<string, ICampaignObjective> objective in objectives)
            {
                if (objective.Value.getCondition() is CompleteMissionCondition && objective.Value.isActive())
                {
                    ConditionData campaignConditionInfo = (ConditionData)((CompleteMissionCondition)objective.Value.getCondition()).campaignConditionData;
                    string missionParameter = ConditionInfo.getMissionParameter(campaignConditionInfo, campaignData.getConditionsPool());
                    if (missionParameter != null)
                    {
                        MissionData campaignMission = campaignData.getCampaignPackage().findMission(campaignConditionInfo.parameterData.getValue(missionParameter));
                        if (campaignMission != null && campaignMission.refName == mission.missionData.refName)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deactivates every trigger that is both a tutorial condition and active, passing true to
        /// deactivate, where campaign teardown passes false.
        /// </summary>
        public void cancelActiveTutorial()
        {
            foreach(KeyValuePair<string, ICampaignTrigger> trigger in triggers)
            {
                if(trigger.Value.isTutorialCondition() && trigger.Value.isActive())
                {
                    ((ICampaignCondition)trigger.Value).deactivate(true);
                }
            }
        }

        /// <summary>
        /// Must be called before condition events can drive checkCampaignState; startCampaign does
        /// not subscribe on its own.
        /// </summary>
        public void activateCampaign()
        {
            campaignPackage.loadAssets();
            Service<Supervisor.SupervisorService>.GetInstance().events.CampaignConditionStateChange += checkCampaignState;
        }

        public void deactivateCampaign()
        {
            // Unsubscribing comes first, so condition changes raised while the conditions below
            // are deactivated no longer reach checkCampaignState through this handler.
            Service<Supervisor.SupervisorService>.GetInstance().events.CampaignConditionStateChange -= checkCampaignState;
		
            foreach(KeyValuePair<string, ICampaignObjective> objective in objectives)
            {
                if(objective.Value.isActive())
                {
                    ((ICampaignCondition)objective.Value).deactivate(false);
                }
            }
            foreach(KeyValuePair<string, ICampaignTrigger> trigger in triggers)
            {
                if(trigger.Value.isActive())
                {
                    ((ICampaignCondition)trigger.Value).deactivate(false);
                }
            }

            campaignPackage.unloadAssets();
        }

        /// <summary>
        /// Activates with false, while importStateData activates saved conditions with true;
        /// objectives are switched on before triggers.
        /// </summary>
        public void startCampaign()
        {
            // check initial active triggers
            foreach(KeyValuePair<string, ICampaignObjective> objective in objectives)
            {
                if (objective.Value.isActiveAtStart())
                {
                    ((ICampaignCondition)objective.Value).activate(false);
                }
            }
            foreach(KeyValuePair<string, ICampaignTrigger> trigger in triggers)
            {
                if(trigger.Value.isActiveAtStart())
                {
                    ((ICampaignCondition)trigger.Value).activate(false);
                }
            }
        }

        /// <summary>
        /// Once the state has left Incomplete, later events change nothing here. Neither sender nor
        /// args is read, which is why the list editors below call it with a null sender. Example:
        /// mustNotFail is empty and mustComplete holds A (inactive, Complete), B (active, Complete)
        /// and C (inactive, Incomplete). C is skipped, countComplete is 2, and the campaign becomes
        /// Complete.
        /// </summary>
        private void checkCampaignState(object sender, Events.Args.CampaignConditionArgs e)
        {
            if (campaignState == ConditionState.Incomplete)
            {
                ConditionState newState = ConditionState.Incomplete;

                int countFailed = 0;

                // A must-not-fail objective counts only while it is active, so a deactivated
                // failed objective does not fail the campaign.
                foreach (var item in mustNotFailObjectives)
                {
                    if (item.Value.isActive() && item.Value.getConditionCompletionState() == ConditionCompletionState.Failed)
                    {
                        countFailed++;
                    }
                }
                if (countFailed > 0)
                {
                    newState = ConditionState.Failed;
                }
                else
                {
                    int countIncomplete = 0;
                    int countComplete = 0;
                    int countFailedObjectives = 0;

                    foreach (var item in mustCompleteObjectives)
                    {
                        ICampaignObjective missionObjective = item.Value;
                        // An inactive objective counts only if it is already Complete; an inactive
                        // Failed or Incomplete objective is ignored.
                        if (missionObjective.isActive() || missionObjective.getConditionCompletionState() == ConditionCompletionState.Complete)
                        {
                            if (missionObjective.getConditionCompletionState() == ConditionCompletionState.Failed)
                            {
                                countFailedObjectives++;
                            }
                            else if (missionObjective.getConditionCompletionState() == ConditionCompletionState.Complete)
                            {
                                countComplete++;
                            }
                            else if (missionObjective.getConditionCompletionState() == ConditionCompletionState.Incomplete)
                            {
                                countIncomplete++;
                            }
                        }
                    }


                    // Failure wins over incompleteness, which wins over completion. With no
                    // counted objectives, including an empty must-complete set, newState stays
                    // Incomplete.
                    if (countFailedObjectives > 0)
                    {
                        newState = ConditionState.Failed;
                    }
                    else if (countIncomplete > 0)
                    {
                        newState = ConditionState.Incomplete;
                    }
                    else if (countComplete > 0 && countIncomplete == 0 && countFailedObjectives == 0)
                    {
                        newState = ConditionState.Complete;
                    }
                }
                setCampaignState(newState);
            }
        }

        /// <summary>
        /// Public and not guarded by the Incomplete check, so callers can set any state directly.
        /// The log line and the event happen only on an actual change.
        /// </summary>
        public void setCampaignState(ConditionState newState)
        {
            if (newState != campaignState)
            {
                campaignState = newState;
                Debug.Log("Campaign STATE: " + campaignState);
                Service<Supervisor.SupervisorService>.GetInstance().events.FireCampaignStateChange(this);
            }


        }

        /// <summary>
        /// objectives[objectiveRefName] throws KeyNotFoundException for an unknown name, and a name
        /// already in the set is ignored. The state is re-evaluated at once, so adding an active
        /// objective that has already failed fails the campaign immediately.
        /// </summary>
        public void addToMustCompleteObjectives(string objectiveRefName)
        {
            if (!mustCompleteObjectives.ContainsKey(objectiveRefName))
            {
                mustCompleteObjectives.Add(objectiveRefName, objectives[objectiveRefName]);
                checkCampaignState(null, new Events.Args.CampaignConditionArgs()
                {
                    campaignCondition = objectives[objectiveRefName]
                });
            }
        }

        /// <summary>
        /// Removal also re-evaluates: removing the last Incomplete objective while the others
        /// counted are Complete completes the campaign.
        /// </summary>
        public void removeFromMustCompleteObjectives(string objectiveRefName)
        {
            if (mustCompleteObjectives.ContainsKey(objectiveRefName))
            {
                mustCompleteObjectives.Remove(objectiveRefName);
                checkCampaignState(null, new Events.Args.CampaignConditionArgs()
                {
                    campaignCondition = objectives[objectiveRefName]
                });
            }
        }

        /// <summary>
        /// Re-evaluates after adding, like the must-complete version, so an active objective that
        /// has already failed fails the campaign at once.
        /// </summary>
        public void addToMustNotFailObjectives(string objectiveRefName)
        {
            if (!mustNotFailObjectives.ContainsKey(objectiveRefName))
            {
                mustNotFailObjectives.Add(objectiveRefName, objectives[objectiveRefName]);
                checkCampaignState(null, new Events.Args.CampaignConditionArgs()
                {
                    campaignCondition = objectives[objectiveRefName]
                });
            }
        }

        /// <summary>
        /// No re-evaluation follows removal here, so the campaign state reflects it only on the
        /// next condition-change event or the next list change that re-evaluates.
        /// </summary>
        public void removeFromMustNotFailObjectives(string objectiveRefName)
        {
            if (mustNotFailObjectives.ContainsKey(objectiveRefName))
            {
                mustNotFailObjectives.Remove(objectiveRefName);
            }
        }

        #region state

        /// <summary>
        /// Records the refName of each active objective and trigger, and each condition's own state
        /// data. That data is tagged with the condition's refName and skipped when the condition
        /// returns null. The keys of both must sets and the threat level are also written.
        /// </summary>
        public CampaignStateData exportStateData()
        {
            CampaignStateData data = new CampaignStateData();

            foreach (var objective in objectives)
            {
                if (objective.Value.isActive())
                {
                    data.activeObjectives.Add(objective.Key);
                }

                CampaignStateData.CampaignConditionStateData conditionData = objective.Value.getConditionState();
                if (conditionData != null)
                {
                    conditionData.conditionRefName = objective.Key;
                    data.campaignConditionStateData.Add(conditionData);
                }
            }
            foreach (var trigger in triggers)
            {
                if (trigger.Value.isActive())
                {
                    data.activeTriggers.Add(trigger.Key);
                }

                CampaignStateData.CampaignConditionStateData conditionData = trigger.Value.getConditionState();
                if (conditionData != null)
                {
                    conditionData.conditionRefName = trigger.Key;
                    data.campaignConditionStateData.Add(conditionData);
                }
            }

            foreach (var objective in mustCompleteObjectives)
            {
                data.mustCompleteObjectives.Add(objective.Key);
            }

            foreach (var objective in mustNotFailObjectives)
            {
                data.mustNotFailObjectives.Add(objective.Key);
            }

            data.threatLevel = threatLevel;

            return data;
        }

        /// <summary>
        /// Every refName in the active and must lists must exist in its table, or the lookup throws
        /// KeyNotFoundException. The must sets are filled with Add, so a name already present
        /// throws ArgumentException; this expects the empty sets the constructor leaves. The
        /// campaign state is not re-evaluated here.
        /// </summary>
        public void importStateData(CampaignStateData data)
        {
            for (int i = 0; i < data.activeObjectives.Count; i++)
            {
                ((ICampaignCondition)objectives[data.activeObjectives[i]]).activate(true);
            }
            for (int i = 0; i < data.activeTriggers.Count; i++)
            {
                ((ICampaignCondition)triggers[data.activeTriggers[i]]).activate(true);
                Debug.Log("Activating: " + data.activeTriggers[i] + ": " + triggers[data.activeTriggers[i]].getConditionCompletionState());
            }
            for (int i = 0; i < data.mustCompleteObjectives.Count; i++)
            {
                mustCompleteObjectives.Add(data.mustCompleteObjectives[i], objectives[data.mustCompleteObjectives[i]]);
            }

            for (int i = 0; i < data.mustNotFailObjectives.Count; i++)
            {
                mustNotFailObjectives.Add(data.mustNotFailObjectives[i], objectives[data.mustNotFailObjectives[i]]);
            }

            // Condition states are restored only after every activation, so saved values replace
            // any state that activate(true) sets. A refName present in both objectives and
            // triggers gets the same data applied to both.
            for (int i = 0; i < data.campaignConditionStateData.Count; i++)
            {
                if (objectives.ContainsKey(data.campaignConditionStateData[i].conditionRefName))
                {
                    objectives[data.campaignConditionStateData[i].conditionRefName].setConditionState(data.campaignConditionStateData[i]);
                }
                if (triggers.ContainsKey(data.campaignConditionStateData[i].conditionRefName))
                {
                    triggers[data.campaignConditionStateData[i].conditionRefName].setConditionState(data.campaignConditionStateData[i]);
                }
            }

            threatLevel = data.threatLevel;
        }

        #endregion

        /// <summary>
        /// Clamps to 1..maxThreat after adding. Example with maxThreat 5: threat 3 plus 4 gives 7,
        /// which is clamped to 5; threat 3 minus 6 gives -3, which is raised to 1.
        /// </summary>
        public void changeThreatLevel(int byAmount)
        {
            threatLevel += byAmount;
            if (threatLevel < 1)
            {
                threatLevel = 1;
            }
            else if(threatLevel > campaignData.maxThreat)
            {
                threatLevel = campaignData.maxThreat;
            }
        }

        /// <summary>
        /// Routes one graph output by its target refName, checking commands, then objectives, then
        /// triggers; only the first table that holds the name receives it. Commands react only to
        /// the input name "execute" and run through the scheduler. Objectives and triggers react to
        /// "activate" and "deactivate", passing false. Unknown refNames and other input names are
        /// ignored without a log.
        /// </summary>
        public void nodeDispatcher(Output output)
        {
            if(campaignCommands.ContainsKey(output.targetRefName))
            {
                if(output.targetInputName == "execute")
                {
                    Debug.Log("EXECUTE: " + campaignCommands[output.targetRefName].command);
                    commandScheduler.run(campaignCommands[output.targetRefName]);
                }
            }
            else if(objectives.ContainsKey(output.targetRefName))
            {
                if(output.targetInputName == "activate")
                {
                    ((ICampaignCondition)objectives[output.targetRefName]).activate(false);
                }
                else if(output.targetInputName == "deactivate")
                {
                    ((ICampaignCondition)objectives[output.targetRefName]).deactivate(false);
                }
            }
            else if(triggers.ContainsKey(output.targetRefName))
            {
                if (output.targetInputName == "activate")
                {
                    ((ICampaignCondition)triggers[output.targetRefName]).activate(false);
                }
                else if (output.targetInputName == "deactivate")
                {
                    ((ICampaignCondition)triggers[output.targetRefName]).deactivate(false);
                }
            }
        }
    }
}
