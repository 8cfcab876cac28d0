/*
 * Shows the tactical game speed and pause state, and turns button presses into speed and pause
 * changes on the match. Init must run before the other methods: it picks the editor readout or the
 * normal speed control and subscribes to guided-mode and pause events, which OnDestroy
 * unsubscribes. In editor mode Update polls the speed and rewrites the readout only when it
 * changes.
 */
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using TMPro;
using JALNERO.Core.Events;

namespace JALNERO.Core.Tactical
{
    public class GameSpeedController : MonoBehaviour 
    {
        public GameObject gameSpeedEditorContainer;
        public TextMeshProUGUI gameSpeedEditorValue;
        public GameObject gameSpeedContainer;
        public TextMeshProUGUI gameSpeedValue;
        MapController mapController;
        public GameObject pauseButton;
        Match match;
        bool editorMode = false;
        float lastGameSpeedSetting;
        public GameObject pausedMessage;

        void Awake (){
        }
        
        void OnDestroy (){
            // Removing a handler that was never added does nothing, so this also works when init
            // never ran.
            Service<Supervisor.SupervisorService>.GetInstance().events.TutorialSetGuidedMode -= guidedModeChangeHandler;
            Service<Supervisor.SupervisorService>.GetInstance().events.PauseStateChange -= pauseStateChangeHandler;
        }
        
        /// <summary>
        /// Guided mode on resets the speed and hides the normal control, and off shows it again;
        /// the editor readout is left alone.
        /// </summary>
        void guidedModeChangeHandler (object sender, GameEventArgsBool e){
            if (!editorMode)
            {
                if (e.setting == true)
                {
                    match.resetGameSpeed();
                    updateText();
                    gameSpeedContainer.SetActive(false);
                }
                else
                {
                    gameSpeedContainer.SetActive(true);
                }
            }
        }

        public void init(Match match, MapController mapController)
        {
            this.match = match;
            this.mapController = mapController;
            editorMode = match.state.campaign.campaignData.getRunningFromEditor();
            if (editorMode)
            {
                gameSpeedEditorContainer.SetActive(true);
                gameSpeedContainer.SetActive(false);
            }
            else
            {
                gameSpeedEditorContainer.SetActive(false);
                gameSpeedContainer.SetActive(true);
                updateText();
            }
            Service<Supervisor.SupervisorService>.GetInstance().events.TutorialSetGuidedMode += guidedModeChangeHandler;
            Service<Supervisor.SupervisorService>.GetInstance().events.PauseStateChange += pauseStateChangeHandler;
        }

        void pauseStateChangeHandler (object sender, GameEventArgsBool e){
            UpdatePauseButtonState();
        }

        void Update()
        {
            if (editorMode)
            {
                // lastGameSpeedSetting starts at 0, so the first frame writes the readout unless
                // the speed is 0.
                if (lastGameSpeedSetting != match.getGameSpeed())
                {
                    gameSpeedEditorValue.text = match.getGameSpeed().ToString();
                    lastGameSpeedSetting = match.getGameSpeed();
                }
            }
        }

        public void handleButtonPress()
        {
            // Speeds rounding below 3 go to setGameSpeed(1), and 3 or more go to
            // setGameSpeedAbsolute(2). Example: 1x rounds to 1 and takes the first branch, while
            // 4x takes the second; RoundToInt rounds halves to even, so 2.5 becomes 2.
            if (UnityEngine.Mathf.RoundToInt(match.getGameSpeed()) < 3)
            {
                match.setGameSpeed(1);
            }
            else
            {
                match.setGameSpeedAbsolute(2);
            }
            updateText();
        }

        /// <summary>
        /// The button only lifts a pause it set itself; while paused from elsewhere a press does
        /// nothing.
        /// </summary>
        public void handleTacticalPausePress()
        {
            if (!match.IsPaused())
            {
                match.SetPausedFromTactical(true);
            }
            else
            {
                if (match.IsPausedFromTactical())
                {
                    match.SetPausedFromTactical(false);
                }
            }
        }

        public void OnEnable()
        {
            // Nothing is shown until init has set match.
            if (match == null)
            {
                return;
            }
            Debug.Log("Speed control enable: " + match.getGameSpeed()  + "x");
            if (!editorMode && match != null)
            {
                Debug.Log("Speed control update text: " + match.getGameSpeed()  + "x");
                updateText();
            }
            UpdatePauseButtonState();
        }

        void updateText()
        {
            gameSpeedValue.text = match.getGameSpeed().ToString() + "x";
        }

        /// <summary>
        /// Turns the pause button's attention highlight and the paused message on while the match
        /// is paused from tactical and off otherwise; the activeSelf checks skip SetActive when the
        /// message is already in that state.
        /// </summary>
        public void UpdatePauseButtonState()
        {
            if (!match.IsPausedFromTactical())
            {
                Service<Supervisor.SupervisorService>.GetInstance().events.FireUIEffect(pauseButton, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, false);
                if (pausedMessage.activeSelf)
                {
                    pausedMessage.SetActive(false);
                }
            }
            else
            {
                if (match.IsPausedFromTactical())
                {
                    Service<Supervisor.SupervisorService>.GetInstance().events.FireUIEffect(pauseButton, JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention, true);
                    if (!pausedMessage.activeSelf)
                    {
                        pausedMessage.SetActive(true);
                    }
                }
            }
        }
    }
}
