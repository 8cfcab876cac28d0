/*
 * Three kinds of campaign condition: completing a mission, the campaign starting, and arriving.
 */
namespace JALNERO.Core.DFScript.Campaigns
{
    public enum ConditionType
    {
        CompleteMission,
        CampaignStart,
        Arrive
    }
}
