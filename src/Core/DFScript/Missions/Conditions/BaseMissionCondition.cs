/*
 * Shared base for mission objectives and triggers. It holds the owning Mission and its
 * ConditionData, tracks the active flags and the completion state, and runs the data's command
 * lists through mission.nodeDispatcher. Each subclass computes a state in evaluate and passes it
 * to setConditionCompletionState. That method fires the state-change event and, on Complete or
 * Failed, calls onComplete or onFail, which call the subclass deactivate. In the shown subclasses,
 * activate calls onActivate and subscribes handlers to game events, and deactivate calls
 * onDeactivate and removes those handlers.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public abstract class BaseMissionCondition
    {
        public Mission mission;
        public DFScriptController.ConditionData missionConditionData;

        protected bool active;
        /// <summary>
        /// hasBeenActive is only ever set, by onActivate, and is not cleared here, so wasActive
        /// stays true after deactivation.
        /// </summary>
        protected bool hasBeenActive;

        protected ConditionCompletionState objectiveState;
        public BaseMissionCondition(Mission mission, DFScriptController.ConditionData missionConditionData)
        {
            this.mission = mission;
            this.missionConditionData = missionConditionData;
        }

        public ConditionCompletionState getConditionCompletionState()
        {
            return objectiveState;
        }

        public bool isActiveAtStart()
        {
            return missionConditionData.activeAtStart;
        }

        public bool isActive() { return active; }
        public bool wasActive() { return hasBeenActive; }

        public abstract IList<ShipStock> getTargetShips();
        public abstract void evaluate();
        public abstract void activate(bool withoutEvents = false);
        public abstract void deactivate();

        public virtual void factionEventHandler(object sender, GameEventArgsOps args) { }

        public virtual void itemEventHandler(object sender, GameEventArgsOps args)
        {
            itemEventHandlerCommon(args.source);
        }

        /// <summary>
        /// Evaluates at most once per event, and only when the event's ship is among the created
        /// ships of an item group named in the condition data; ships outside those groups are
        /// ignored.
        /// </summary>
        void itemEventHandlerCommon(JALNERO.Core.Tactical.Ship.OperationsControl ops)
        {
            bool doEval = false;
            for (int i = 0; i < missionConditionData.itemGroups.Count; i++)
            {
                string key = missionConditionData.itemGroups[i];
                if (mission.missionItemGroups[key].createdShips.Contains(ops.databaseShip.shipStock))
                {
                    doEval = true;
                }
            }
            if (doEval)
            {
                evaluate();
            }
        }

        /// <summary>
        /// Having an overload with the same name lets a subclass attach one method group to events
        /// that carry GameEventArgsChangeFaction as well as GameEventArgsOps; here the ship comes
        /// from args.ops rather than args.source.
        /// </summary>
        public virtual void itemEventHandler(object sender, GameEventArgsChangeFaction args)
        {
            itemEventHandlerCommon(args.ops);
        }

        public void setConditionCompletionState(ConditionCompletionState newState)
        {
            // Equal states return early, so repeated evaluations with no change fire no events and
            // run no commands.
            if (objectiveState != newState) {
                bool persist = false;

                // A persistent trigger keeps objectiveState unchanged and skips deactivation, so
                // it can fire again and again: at Incomplete, being passed Complete runs its
                // onComplete commands, leaves it at Incomplete, and runs them again the next time
                // Complete is passed.
                if (missionConditionData is DFScriptController.TriggerData)
                {
                    persist = ((DFScriptController.TriggerData)missionConditionData).persistant;
                }

                if (!persist) {
                    objectiveState = newState;
                }

                // The state is stored before the event fires, so listeners such as
                // ConditionResolvedCondition read the new value through
                // getConditionCompletionState. The cast needs the subclass to implement
                // IMissionCondition, as all the shown subclasses do.
                Service<SupervisorService>.GetInstance().events.FireMissionConditionStateChange((IMissionCondition)this);

                if (newState == ConditionCompletionState.Complete)
                {
                    onComplete(persist);
                }

                if (newState == ConditionCompletionState.Failed)
                {
                    onFail(persist);
                }
            }
        }

        public void onActivate(bool withoutEvents = false) {
            active = true;
            hasBeenActive = true;

            Debug.Log("Activating: " + missionConditionData.displayName);
            // With withoutEvents set, the flags change but no state-change event is fired and no
            // onActivate commands run.
            if (!withoutEvents) {
                Debug.Log("Dispatcher sees " + missionConditionData.onActivate.Count + " onActivate commands");
                Service<SupervisorService>.GetInstance().events.FireMissionConditionStateChange((IMissionCondition)this);

                for (int i = 0; i < missionConditionData.onActivate.Count; i++)
                {
                    mission.nodeDispatcher(missionConditionData.onActivate[i]);
                }
            }
        }

        public void onDeactivate()
        {
            active = false;


            Service<SupervisorService>.GetInstance().events.FireMissionConditionStateChange((IMissionCondition)this);

            for (int i = 0; i < missionConditionData.onDeactivate.Count; i++)
            {
                mission.nodeDispatcher(missionConditionData.onDeactivate[i]);
            }
        }

        public void onComplete(bool persist = false)
        {
            if (!persist)
            {
                // deactivate runs before the onComplete commands are dispatched, so the
                // condition's handlers are already removed when those commands execute.
                deactivate();
            }

            for (int i = 0; i < missionConditionData.onComplete.Count; i++)
            {
                mission.nodeDispatcher(missionConditionData.onComplete[i]);
            }
        }

        public void onFail(bool persist = false)
        {
            if (!persist)
            {
                deactivate();
            }

            for (int i = 0; i < missionConditionData.onFail.Count; i++)
            {
                mission.nodeDispatcher(missionConditionData.onFail[i]);
            }
        }

        public virtual void continuousEvaluate() { }

        /// <summary>
        /// Null means there is no extra state to save; ConditionResolvedCondition overrides this
        /// pair to store its resolved refNames.
        /// </summary>
        public virtual MissionConditionStateData getConditionState()
        {
            return null;
        }

        public virtual void setConditionState(MissionConditionStateData conditionState)
        {
        }

        public virtual string getProgressText() { return ""; }

        public string getRefName() {

            return missionConditionData.refName;
        }
    }
}
