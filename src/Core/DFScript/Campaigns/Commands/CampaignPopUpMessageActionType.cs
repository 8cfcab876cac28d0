/*
 * Two actions a campaign pop-up message can take: continue, or end the campaign.
 */
namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    public enum CampaignPopUpMessageActionType
    {
        Continue,
        EndCampaign,
    }
}
