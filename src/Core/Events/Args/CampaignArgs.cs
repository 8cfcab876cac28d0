/*
 * Event payload holding a single campaign, which stays null until the sender sets it.
 */
namespace JALNERO.Core.Events.Args
{
    public class CampaignArgs : System.EventArgs
    {
        public JALNERO.Core.DFScript.Campaigns.Campaign campaign { get; set; }
    }
}
