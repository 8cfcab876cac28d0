/*
 * Holds the scene's references to the tactical UI parts, such as mission, notification, timer,
 * ship list, build, station, speed, shortcut and photo mode controllers, so other code can reach
 * them through one component. They are assigned in the inspector; this class has no logic of its
 * own, and its OnDisable does nothing.
 */
using JALNERO;
using JALNERO.UI.Buttons;
using JALNERO.UI.Tactical.ShipBuild;
using JALNERO.UI.Tactical.ShipList;
using JALNERO.UI.Tactical.ShipUI;
using JALNERO.UI.Tactical.StationManager;
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.UI;
using JALNERO.Core.Tactical.UI.ShipList;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical.MissionMessages;
using JALNERO.UI.Tactical.Notifications;
using Glide;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical {
  public class GameUIReferences : MonoBehaviour {
    
    /// <summary>
    /// Root object for the controls used during active play.
    /// </summary>
    public GameObject activeGameControls;
    
    public JALNERO.Core.Tactical.PhotoMode.PhotoModeController photoModeController;
    public MissionDetailsUI missionDetailsUi;
    public NotificationManager notificationManager;
    public MissionMessageManager missionMessageManager;
    public MissionTimerManager missionTimerManager;
    public ShipListController shipListUI;
    public BuildManagerUIController buildManagerUiController;
    public ShipUIManager shipUiManager;
    public StationPanel stationPanel;
    /// <summary>
    /// Both station lists share the StationListManager type; one serves builds and the other
    /// modules.
    /// </summary>
    public StationListManager stationBuildListManager;
    public StationListManager stationModuleListManager;
    public GameSpeedController gameSpeedController;
    public DeployButtonHighlighter deployButtonHighlighter;

    public ShortcutController shortcutController;

    public GameObject moveControlTips;

    void OnDisable() {
    }
  }
}
