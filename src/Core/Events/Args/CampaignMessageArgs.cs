/*
 * Event payload pairing a campaign with the script command data for a message; both properties
 * start null.
 */
using JALNERO.Core.Data.DFScript;

namespace JALNERO.Core.Events.Args
{
    public class CampaignMessageArgs : System.EventArgs
    {
        public JALNERO.Core.DFScript.Campaigns.Campaign campaign { get; set; }
        public DFScriptController.CommandData campaignMessageData { get; set; }
    }
}
