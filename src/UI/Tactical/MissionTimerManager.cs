/*
 * Shows one mission timer at a time as minutes and seconds. init subscribes to timer events:
 * activation queues a timer the player is meant to see, and deactivation or finish removes it,
 * clearing the display when it was the one showing. ManualUpdate, called from outside, picks the
 * oldest queued timer when none is shown and rewrites the text on each call. The display is hidden
 * by deactivating this object.
 */
using System.Collections.Generic;
using JALNERO;
using JALNERO.UI.Animation;
using TMPro;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical {
  public class MissionTimerManager : MonoBehaviour {

    public TextPrinter title;
    public Text timerText;
    
    public GameObject timerBox;

    private List<MissionTimer> missionTimers;
    private MissionTimer currentMissionTimer;

    public void init() {
      missionTimers = new List<MissionTimer>();
      // The object is inactive whenever no timer shows, so its own Update would not run; the
      // display depends on ManualUpdate instead.
      clearTimer();
      
      Service<SupervisorService>.GetInstance().events.MissionTimerActivate += add;
      Service<SupervisorService>.GetInstance().events.MissionTimerDeactivate += remove;
      Service<SupervisorService>.GetInstance().events.MissionTimerFinish += remove;
    }

    void OnDestroy() {
      Service<SupervisorService>.GetInstance().events.MissionTimerActivate -= add;
      Service<SupervisorService>.GetInstance().events.MissionTimerDeactivate -= remove;
      Service<SupervisorService>.GetInstance().events.MissionTimerFinish -= remove;
    }
    
    public void add(object sender, MissionTimerArgs e) {
      // Timers not shown to the player are never queued, so remove skips them as well.
      if (e.missionTimer.missionTimerData.showToPlayer) {
        missionTimers.Add(e.missionTimer);
      }
      Debug.Log("Mission timer event: " + e.missionTimer.missionTimerData.displayName);
    }
    
    public void remove(object sender, MissionTimerArgs e) {
      Debug.Log("Remove timer...");
      if (e.missionTimer.missionTimerData.showToPlayer) {
        missionTimers.Remove(e.missionTimer);
        if (currentMissionTimer == e.missionTimer) {
          clearTimer();
        }
      }
    }

    public void ManualUpdate() {
      if (missionTimers.Count > 0 && currentMissionTimer == null) {
        showNextTimer();
      }
      if (currentMissionTimer != null) {
        // Whole minutes and leftover whole seconds, e.g. 125.7 seconds left gives 2 and 5, shown
        // as 2:05.
        float minutes = Mathf.FloorToInt(currentMissionTimer.timeLeft / 60);
        float seconds = Mathf.FloorToInt(currentMissionTimer.timeLeft % 60);
        timerText.text = minutes.ToString() + ":" + (seconds < 10 ? "0" : "") + seconds.ToString();
      }
    }

    private void showNextTimer() {
      // Takes the timer queued first; the rest wait until it is removed.
      currentMissionTimer = missionTimers[0];
      gameObject.SetActive(true);
      title.setText(currentMissionTimer.missionTimerData.displayName);
    }

    private void clearTimer() {
      gameObject.SetActive(false);
      currentMissionTimer = null;
    }

  }
}
