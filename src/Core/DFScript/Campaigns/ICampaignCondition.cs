/*
 * Contract for a campaign condition that holds both a completion state and a
 * CampaignConditionStateData record, each with a getter and setter. It can be activated and
 * deactivated, with an option to suppress events, and evaluated once or continuously. onComplete
 * and onFail take a persist flag that defaults to false, and the condition reports whether it is
 * active now, was active before, starts active, or belongs to a tutorial.
 */
using static JALNERO.Core.Data.GameState.StateData;

namespace JALNERO.Core.DFScript.Campaigns
{
    public interface ICampaignCondition
    {
        ConditionCompletionState getConditionCompletionState();

        void setConditionCompletionState(ConditionCompletionState state);

        CampaignStateData.CampaignConditionStateData getConditionState();

        void setConditionState(CampaignStateData.CampaignConditionStateData conditionState);

        void activate(bool withoutEvents = false);

        void deactivate(bool withoutEvents = false);

        void evaluate();

        bool isActiveAtStart();

        bool isActive();

        bool wasActive();

        void onActivate(bool withoutEvents = false);

        void onDeactivate(bool withoutEvents = false);

        void onComplete(bool persist = false);

        void onFail(bool persist = false);

        void continuousEvaluate();

        bool isTutorialCondition();

        string getRefName();
    }
}
