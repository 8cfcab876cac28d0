/*
 * Shows the local player's command points as a number and a fill bar, animated with a Glide
 * tweener. Start subscribes to point changes and fires one for the local faction so the readout is
 * drawn at once. On each change the fill is points over the campaign maximum: on a gain the
 * highlight bar leads and the main bar follows, on a loss the main bar drops first and the
 * highlight trails. A small button component switches the game to manager mode.
 */
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Animation;
using TMPro;
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using Glide;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical {
  public class CommandPointsUIController : MonoBehaviour {
    public Image commandPointBar;
    public Image commandPointBarHighlight;
    public Text commandPointValue;
            
    public CommandPointService commandPointService;
    public JALNERO.Core.Match match;

    private float tweenerUpdateTime = 0.5f;

    /// <summary>
    /// Last shown point count, compared with each new value to choose the gain or loss animation.
    /// </summary>
    private int commandPoints = 0;
    
    Tweener tweener;
    
    void Start() {
      Service<SupervisorService>.GetInstance().events.CommandPointsChange += updateCommandPoints;
      tweener = new Tweener();

      commandPointService = Service<CommandPointService>.GetInstance();
      match = Service<SupervisorService>.GetInstance().match;
      Service<SupervisorService>.GetInstance().events.FireCommandPointsChange( Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
    }

    void OnDestroy() {
      Service<SupervisorService>.GetInstance().events.CommandPointsChange -= updateCommandPoints;
    }

    private void updateCommandPoints(object sender, GameEventArgs args) {
      if (args.faction == Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction) {
        int lastCommandPoints = commandPointService.getPoints(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
        float barAmount = 0f;
        if (lastCommandPoints > 0) {
          // E.g. 30 points with a maximum of 120 gives 0.25; zero or fewer points leave the bar
          // empty.
          barAmount = (float)lastCommandPoints / (float)match.state.campaignPackage.campaignData.commandPointMaximum;    
        }
        if (lastCommandPoints > commandPoints) {
          // Both animations start the highlight from the main bar's current fill.
          commandPointBarHighlight.fillAmount = commandPointBar.fillAmount;
          // Each tween lasts 0.25 seconds, and the second starts after a 0.25 second delay, so the
          // bars move one after the other.
          tweener.Tween(commandPointBarHighlight, new { fillAmount = barAmount }, (tweenerUpdateTime / 2), 0f);
          tweener.Tween(commandPointBar, new { fillAmount = barAmount }, (tweenerUpdateTime / 2), (tweenerUpdateTime / 2) );
        } else if (lastCommandPoints < commandPoints) {
          commandPointBarHighlight.fillAmount = commandPointBar.fillAmount;
          tweener.Tween(commandPointBar, new { fillAmount = barAmount }, (tweenerUpdateTime / 2), 0f);
          tweener.Tween(commandPointBarHighlight, new { fillAmount = barAmount }, (tweenerUpdateTime / 2), (tweenerUpdateTime / 2));
        }
        commandPoints = lastCommandPoints;
        commandPointValue.text = lastCommandPoints.ToString();
      }
    }
    
    void Update() {
      // Unscaled time keeps the bar animating regardless of Time.timeScale.
      tweener.Update(Time.unscaledDeltaTime);
      tweener.Resume();
    }
  }

  internal class ManagerButton : MonoBehaviour {

    public void goToManager() {
      Service<SupervisorService>.GetInstance().setGameMode(SupervisorService.GameMode.Manager);
    }
  }
}
