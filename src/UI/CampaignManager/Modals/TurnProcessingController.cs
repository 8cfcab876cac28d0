/*
 * Coordinates the end of a turn on the campaign screen. A Turn event opens the TurnProcessing
 * modal and marks processing as running; TurnProcessingComplete clears that mark, and both it and
 * each StarmapArrive event try to finish the turn. The turn finishes only when processing is done,
 * no fleet is in transit and this object is active; it then fires TurnComplete, closes the modal
 * and autosaves unless guided mode is on. init and deinit must be called in pairs so that handlers
 * are neither added twice nor left attached.
 */
using JALNERO.Core.Campaign;
using JALNERO.Core.CampaignManager;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Sys;
using JALNERO.UI.CampaignManager.Starmap;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Modals
{
    /// <summary>
    /// Manages UI while the turn is being processed
    /// </summary>
    public class TurnProcessingController : MonoBehaviour {

        public ModalManager modalManager;
        public StarmapUI starmapUI;
        public AutosaveController autosaveController;
        public StrategicUIAudio strategicUIAudio;

        private bool turnProcessingInProgress = false;
       
        private Paths paths;
        /// <summary>
        /// Holds the last TutorialSetGuidedMode setting; false until such an event arrives.
        /// </summary>
        private bool guidedModeEnabled;

        public void init() {
            paths = new Paths();
            JALNERO.Service<SupervisorService>.GetInstance().events.Turn += turnHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.TurnProcessingComplete += turnIncrementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapArrive += starmapArriveHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode += guidedModeChange;
        }

        public void deinit() {
            JALNERO.Service<SupervisorService>.GetInstance().events.Turn -= turnHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.TurnProcessingComplete -= turnIncrementHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.StarmapArrive -= starmapArriveHandler;
            JALNERO.Service<SupervisorService>.GetInstance().events.TutorialSetGuidedMode -= guidedModeChange;
        }

        // Part one: begin turn processing
        private void turnHandler(object sender, GameEventArgs e) {
            JALNERO.Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.TurnProcessing, null);
            strategicUIAudio.playTurnInitiate();
            turnProcessingInProgress = true;
        }

        // Part Two
        private void turnIncrementHandler(object sender, GameEventArgs e) {
            turnProcessingInProgress = false;            
            proceeedIfAllTasksAreComplete();
        }

        public void guidedModeChange(object sender, GameEventArgsBool e) {
            guidedModeEnabled = e.setting;
        }

        private void starmapArriveHandler(object sender, GameEventStarmapTravelArgs e) {
            proceeedIfAllTasksAreComplete();
        }

        private void proceeedIfAllTasksAreComplete() {

            // For example, if processing completes while a fleet is still travelling, nothing
            // happens until that fleet's arrival event calls this again.
            if (!starmapUI.hasFleetInTransit(null) && !turnProcessingInProgress && this.gameObject.activeSelf) {                
                JALNERO.Service<SupervisorService>.GetInstance().events.FireTurnComplete();

                JALNERO.Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.None, null);

                if (!guidedModeEnabled) {
                    autosaveController.startAutoSave();
                }           
            }
        }
    }
}
