/*
 * Two choices for a campaign message portrait: the faction image or a selected portrait.
 */
namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    public enum CampaignMessagePortraitSource
    {
        FactionImage,
        SelectPortrait
    }
}
