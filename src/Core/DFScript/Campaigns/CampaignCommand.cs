/*
 * Lists the commands a campaign script can issue: activating or deactivating objectives and
 * triggers, completing or failing objectives, editing the must-complete and must-not-fail lists,
 * and spawning a mission.
 */
namespace JALNERO.Core.DFScript.Campaigns
{
    public enum CampaignCommand
    {
        ActivateObjective,
        DeactivateObjective,
        ActivateTrigger,
        DeactivateTrigger,
        CompleteObjective,
        FailObjective,
        AddToMustCompleteObjectives,
        RemoveFromMustCompleteObjectives,
        AddToMustNotFailObjectives,
        RemoveFromMustNotFailObjectives,
        SpawnMission
    }
}
