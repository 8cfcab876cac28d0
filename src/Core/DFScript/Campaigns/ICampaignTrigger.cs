/*
 * A campaign condition that also exposes an inner condition, with no text.
 */
namespace JALNERO.Core.DFScript.Campaigns
{
    public interface ICampaignTrigger : ICampaignCondition
    {
        ICampaignCondition getCondition();
    }
}
