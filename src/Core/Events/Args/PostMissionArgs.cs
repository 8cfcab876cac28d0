/*
 * Event payload carrying one battle report, which is null until assigned.
 */
using JALNERO.UI.CampaignManager;

namespace JALNERO.Core.Events.Args
{
    public class PostMissionArgs : System.EventArgs
    {
        public BattleReport battleReport { get; set; }
    }
}
