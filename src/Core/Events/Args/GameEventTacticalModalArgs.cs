/*
 * Event payload choosing a tactical modal type, with an untyped data object that the receiver must
 * cast, and an event name.
 */
using JALNERO.Tactical.UI.Modals;

namespace JALNERO.Core.Events.Args
{
    public class GameEventTacticalModalArgs : System.EventArgs
    {
        public TacticalModalManager.TacticalModalTypes modalType { get; set; }
        public object modalDataObject { get; set; }
        public string eventName { get; set; }
    }
}
