/*
 * Event payload pairing a campaign with the script command data for a pop-up message; neither
 * property is checked here.
 */
using JALNERO.Core.Data.DFScript;

namespace JALNERO.Core.Events.Args
{
    public class CampaignPopUpMessageArgs : System.EventArgs
    {
        public JALNERO.Core.DFScript.Campaigns.Campaign campaign { get; set; }
        public DFScriptController.CommandData campaignPopUpMessageData { get; set; }
    }
}
