/*
 * Shows one mission objective as a row with its text, a completion or fail mark and an active or
 * inactive colour. updateDetails reads the objective given to init; a progress update sets the
 * text at 1.2 scale, and Update eases it back toward normal size once half a second has passed.
 * When a target is set, hovering shows a highlight and a click points the camera at the target.
 */
using System.Collections.Generic;
using JALNERO;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Animation;
using JALNERO.UI.Tactical.Notifications;
using UnityEngine;
using UnityEngine.EventSystems;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace JALNERO.UI.Tactical {
  public class MissionDetailsItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
    
    public MissionDetailsUI missionDetailsUI;
    
    public IMissionObjective missionObjectiveData;

    public TextPrinter description;
    public UnityEngine.UI.Image checkMark;
    public UnityEngine.UI.Image checkMarkFail;
    public UnityEngine.UI.Image hover;
    
    public OperationsControl target;

    private Transform textTransform;

    /// <summary>
    /// Game time after which the text starts easing back to normal scale; at 0 the easing runs from
    /// the start, where the scale is already 1.
    /// </summary>
    private float restoreSizeAt = 0f;
    
    public Color activeColor;
    public Color disabledColor;

    void Awake() {
      hover.gameObject.SetActive(false);
      textTransform = description.transform;
    }

    void Update() {
      if (restoreSizeAt < Time.time) {
        // Closes a share of the gap each frame: at 60 fps the factor is 0.05, so 1.2 becomes 1.19
        // after one frame, approaching 1 without reaching it exactly.
        textTransform.localScale = Vector3.Lerp(textTransform.localScale, Vector3.one, Time.deltaTime * 3.0f);
      }
    }

    public void init(IMissionObjective missionObjectiveData) {
      this.missionObjectiveData = missionObjectiveData;
    }
    
    public void updateDetails(bool fromUpdate = false) {
      // Needs init first, since the objective is read here.
      setChecked(missionObjectiveData.getConditionCompletionState());
      if (fromUpdate) {
        description.setTextInstant(missionObjectiveData.getText());      
        // The enlarged text marks the row that just changed; the time set below keeps it enlarged
        // for half a second.
        textTransform.localScale = new Vector3(1.2f, 1.2f,1.2f);
        restoreSizeAt = Time.time + 0.5f;
      } else {
        description.text = missionObjectiveData.getText();
      }
      
      if (missionObjectiveData.isActive()) {
        description.color = activeColor;
      } else {
        description.color = disabledColor;
      }
    }

    public void setText(string text) {
      description.text = text;
    }

    /// <summary>
    /// Any state other than Complete or Incomplete shows the fail mark.
    /// </summary>
    public void setChecked(ConditionCompletionState status) {
      if (status == ConditionCompletionState.Complete) {
        checkMark.gameObject.SetActive(true);
        checkMarkFail.gameObject.SetActive(false);
      } else if (status == ConditionCompletionState.Incomplete) {
        checkMark.gameObject.SetActive(false);
        checkMarkFail.gameObject.SetActive(false);
      } else {
        checkMark.gameObject.SetActive(false);
        checkMarkFail.gameObject.SetActive(true);
      }
    }

    public void setTarget(OperationsControl ops) {
      this.target = ops;
    }

    /// <summary>
    /// Reports only the success mark, so a failed objective reads as not checked.
    /// </summary>
    public bool isChecked() {
      return checkMark.gameObject.activeSelf;
    }

    public void OnPointerEnter(PointerEventData data) {
      // Rows without a target show no hover highlight and ignore clicks.
      if (target != null) {
        hover.gameObject.SetActive(true);
      }
    }

    public void OnPointerExit(PointerEventData data) {
      if (target != null) {
        hover.gameObject.SetActive(false);
      }
    }

    public void OnPointerClick(PointerEventData data) {
      if (target != null) {        
        Service<TacticalSceneService>.GetInstance().getCameraPositionScript().setCameraFocus(
          new List<GameObject>() { target.gameObject });
      }
    }
    
  }
}
