/*
 * A campaign condition that also exposes an inner condition and its text.
 */
namespace JALNERO.Core.DFScript.Campaigns
{
    public interface ICampaignObjective: ICampaignCondition
    {
        ICampaignCondition getCondition();

        string getText();
    }
}
