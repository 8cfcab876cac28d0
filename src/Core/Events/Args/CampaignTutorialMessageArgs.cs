/*
 * Event payload pairing a campaign with script command data; the data property has the same name
 * as in CampaignMessageArgs.
 */
using JALNERO.Core.Data.DFScript;

namespace JALNERO.Core.Events.Args
{
    public class CampaignTutorialMessageArgs : System.EventArgs
    {
        public JALNERO.Core.DFScript.Campaigns.Campaign campaign { get; set; }
        public DFScriptController.CommandData campaignMessageData { get; set; }
    }
}
