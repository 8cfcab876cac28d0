/*
 * Event payload choosing a modal type, with an untyped data object that the receiver must cast,
 * plus an event name.
 */
using JALNERO.UI.CampaignManager.Modals;

namespace JALNERO.Core.Events.Args
{
    public class GameEventModalArgs : System.EventArgs
    {
        public ModalManager.ModalTypes modalType { get; set; }
        public object modalDataObject { get; set; }
        public string eventName { get; set; }
    }
}
