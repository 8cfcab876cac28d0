/*
 * Drives one button for a group of ability trackers, reading the ability, icon, cost and tutorial
 * tag only from the first tracker. Each frame Update makes the button clickable only when some
 * tracker is both enabled and ready and the local player's funds cover the cost, recolours the
 * cost when affordability flips, fills the timer with activation progress while any tracker is
 * activating and with charge progress otherwise, and mirrors ShipSelection in the selected
 * overlay. A click either hands the trackers to ShipSelection for targeting or activates them all
 * at once.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Buttons;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Tactical.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical {

  public class AbilityButton : MonoBehaviour {

    public string tutorialPrefix = "";
    
    public List<AbilityTracker> abilityTrackers;

    public ConfigurableButton configurableButton;
    public TutorialElement tutorialElement;

    public GameObject costContainer;
    public Image costIcon;
    public TextMeshProUGUI costValue;

    private bool affordable = true;
    private bool lastAffordable = true;
    
    private bool initComplete = false;
    
    /// <summary>
    /// Needs a non-empty list, since element 0 is read straight away; the list is copied, so later
    /// changes to the caller's list do not reach this button.
    /// </summary>
    public void init(List<AbilityTracker> abilityTracker) {
      abilityTrackers = new List<AbilityTracker>(abilityTracker);
      ModuleData moduleData = abilityTrackers[0].moduleStock.getGameData<ModuleData>();
      configurableButton.setIcon(abilityTrackers[0].icon);
      configurableButton.setPrimaryAction(buttonActivate);
      configurableButton.setTooltip(Localize.GetText(moduleData.getTranslationKey("displayName"), moduleData.displayName), true);
      
      if (tutorialElement != null) {
        tutorialElement.SetTutorialTag(tutorialPrefix + moduleData.getPrefabName());
      }

      // The cost box only appears for a positive activation cost; zero or less hides it.
      if (abilityTrackers[0].ability.activationCost > 0) {
        costContainer.SetActive(true);
        costValue.text = abilityTracker[0].ability.activationCost.ToString();
      } else {
        costContainer.SetActive(false);
      }
      
      // Colours the cost right away instead of waiting for Update to see affordability change.
      updateCost(canAfford());
        
      // Marks the trackers as set, which updateSelectionState waits for before it reads the first
      // tracker.
      initComplete = true;
    }

    public void showCostOverlay() {
      
    }
        
    public bool anyTrackersEnabled() {
      for (int i = 0; i < abilityTrackers.Count; i++) {
        if (abilityTrackers[i].isEnabled()) {
          return true;
        }
      }
      return false;
    }

    public bool anyTrackersReady() {
      for (int i = 0; i < abilityTrackers.Count; i++) {
        if (abilityTrackers[i].isReady()) {
          return true;
        }
      }
      return false;
    }
    
    public bool anyTrackersEnabledAndReady() {
      for (int i = 0; i < abilityTrackers.Count; i++) {
        if ( (abilityTrackers[i].isEnabled() && abilityTrackers[i].isReady()) ) {
          return true;
        }
      }
      return false;
    }

    public bool anyTrackersActivating() {
      for (int i = 0; i < abilityTrackers.Count; i++) {
        if (abilityTrackers[i].isActivating()) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Scratch fields reused on every call so the per-frame search allocates nothing.
    /// </summary>
    private float activatePercentage = 0f;
    private float loopActivatePercentage = 0f;
    
    /// <summary>
    /// Returns the highest activation percentage among the trackers, e.g. 0.2 and 0.7 give 0.7; an
    /// empty list or values of zero or below give 0.
    /// </summary>
    public float getBestActivatePercentage() {
      activatePercentage = 0f;
      for (int i = 0; i < abilityTrackers.Count; i++) {
        loopActivatePercentage = abilityTrackers[i].getActivatePercentage();
        if (loopActivatePercentage > activatePercentage) {
          activatePercentage = loopActivatePercentage;
        }
      }
      return activatePercentage;
    }

    private float chargePercentage = 0f;
    private float loopChargePercentage = 0f;

    /// <summary>
    /// Same search as getBestActivatePercentage, over charge percentages.
    /// </summary>
    public float getBestChargePercentage() {
      chargePercentage = 0f;
      for (int i = 0; i < abilityTrackers.Count; i++) {
        loopChargePercentage = abilityTrackers[i].getChargePercentage();
        if (loopChargePercentage > chargePercentage) {
          chargePercentage = loopChargePercentage;
        }
      }
      return chargePercentage;
    }
    
    void Update() {
      // Keeping last frame's value lets the cost colours change only on the frame affordability
      // flips.
      lastAffordable = affordable;
      affordable = canAfford();
      if (anyTrackersEnabledAndReady() && affordable) {
        configurableButton.button.interactable = true;
      } else {
        configurableButton.button.interactable = false;
      }

      if (affordable != lastAffordable) {
        updateCost(affordable);
      }
      
      // Activation progress takes precedence on the timer; charge progress shows only when no
      // tracker is activating.
      if (anyTrackersActivating()) {
        configurableButton.setTimerFill(getBestActivatePercentage());
      } else {
        configurableButton.setTimerFill(getBestChargePercentage());
      }
      updateSelectionState();
    }

    private void updateCost(bool affordable) {
      if (affordable) {
        costIcon.color = UnityEngine.Color.white;
        costValue.color = UnityEngine.Color.white;
      } else {
        costIcon.color = UnityEngine.Color.red;
        costValue.color = UnityEngine.Color.red;
      }
    }

    /// <summary>
    /// Needs only a ready tracker, not an enabled one; abilities whose start is not Target do
    /// nothing here.
    /// </summary>
    public void buttonActivate(object data) {
      if (anyTrackersReady()) {
        if (abilityTrackers[0].ability.start == AbilityData.Start.Target &&
            abilityTrackers[0].ability.appliesTo != AbilityData.AppliesTo.Self) {
          // Abilities aimed at others pass every tracker to ShipSelection and switch the pointer
          // so the player can pick a target.
          ShipSelection.selected(abilityTrackers);
          MousePointer.SetMode(
            GameInputs.getMousePointerForAbility(abilityTrackers[0].ability, false), MouseSubModes.None, false);
        } else if (abilityTrackers[0].ability.start == AbilityData.Start.Target &&
                   abilityTrackers[0].ability.appliesTo == AbilityData.AppliesTo.Self) {
          // Target-start abilities that apply to self fire on every tracker at once, without a
          // target pick.
          for (int i = 0; i < abilityTrackers.Count; i++) {
            abilityTrackers[i].activate();
          }
        }
      }
    }

    
    public void updateSelectionState() {
      if (initComplete) {
        // The overlay is only touched when it disagrees with whether the first tracker is in
        // ShipSelection.selectedAbilityTracker.
        if (ShipSelection.selectedAbilityTracker.Contains(abilityTrackers[0]) != configurableButton.selectedOverlay.activeSelf) {
          configurableButton.selectedOverlay.SetActive(ShipSelection.selectedAbilityTracker.Contains(abilityTrackers[0]));
        }
      }
    }

    /// <summary>
    /// Compares the first tracker's activation cost with the local player's faction funds, e.g.
    /// funds 5 and cost 8 give false; a cost of zero passes whenever funds are not negative.
    /// </summary>
    public bool canAfford() {
      int cost = abilityTrackers[0].ability.activationCost;
      if (Service<SupervisorService>.GetInstance().match.state.factionStates.getFunds(
            Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.factionId) >= cost) {
        return true;
      }
      return false;
    }
  }
}
