/*
 * Holds a notification's text and its aggregate notification data.
 */
namespace JALNERO.UI.Tactical.TacticalNotifications {
  public class TacticalNotification {

    public string text = "";
    
    public TacticalNotificationData aggregateNotificationData = new TacticalNotificationData();
    
  }
}
