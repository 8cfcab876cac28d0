using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using UnityEngine;

namespace JALNERO.UI.Tactical.TacticalNotifications
{
    /// <summary>
    /// What one tactical notification is about: its kind, the ship it concerns, an optional item
    /// name (the ability), where to look (an object, or a location), more ships it covers, whether
    /// the camera goes there by itself and whether it is shown at once rather than gathered with
    /// others of its kind.
    /// </summary>
    public class TacticalNotificationData
    {
        public TacticalNotificationManager.TacticalNotificationType notificationType;
        public ShipStock notificationSubject;
        public string itemName;
        public GameObject focusItem;
        public Vector3 focusLocation;
        public List<ShipStock> otherFocusItems;
        public bool useCamera;
        public bool instant;
    }
}
