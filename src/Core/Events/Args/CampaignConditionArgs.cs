/*
 * Event payload carrying one campaign condition through its interface, so any implementation fits.
 */
using JALNERO.Core.DFScript.Campaigns;

namespace JALNERO.Core.Events.Args
{
    public class CampaignConditionArgs : System.EventArgs
    {
        public ICampaignCondition campaignCondition { get; set; }
    }
}
