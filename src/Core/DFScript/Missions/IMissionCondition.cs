/*
 * Contract for a mission condition that mirrors ICampaignCondition but stores a
 * MissionConditionStateData record, and adds the list of ShipStock it targets and a progress text.
 * It keeps a completion state, can be activated, deactivated and evaluated once or continuously,
 * and its onComplete and onFail take a persist flag. Unlike the campaign version, deactivate and
 * onDeactivate take no withoutEvents flag.
 */
using System.Collections.Generic;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.DFScript.Missions
{
    public interface IMissionCondition
    {
        ConditionCompletionState getConditionCompletionState();

        void setConditionCompletionState(ConditionCompletionState state);

        TacticalStateData.MissionStateData.MissionConditionStateData getConditionState();

        void setConditionState(TacticalStateData.MissionStateData.MissionConditionStateData conditionState);

        IList<ShipStock> getTargetShips();

        void activate(bool withoutEvents = false);

        void deactivate();

        void evaluate();

        bool isActiveAtStart();

        bool isActive();

        bool wasActive();

        void onActivate(bool withoutEvents = false);

        void onDeactivate();

        void onComplete(bool persist = false);

        void onFail(bool persist = false);

        void continuousEvaluate();

        string getProgressText();

        string getRefName();
    }
}
