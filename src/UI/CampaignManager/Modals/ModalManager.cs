/*
 * Shows one campaign modal panel at a time in response to CampaignModalChange events. Each change
 * hides the panel of the current modal and records the new type. It then switches the starmap
 * shortcut input category on only when no modal is open outside guided mode, activates the new
 * panel, passes it the event's data object cast to the type it expects, and picks which overlay
 * covers the screen. Opening and closing both go through the supervisor's event, so close() and
 * other senders such as notification buttons reach activateModal the same way. The currently open
 * type is the only state kept here.
 */
using JALNERO.Core.Campaign;
using JALNERO.Core.CampaignManager.UI.Modals;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GBInput;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using JALNERO.UI.CampaignManager.Modals.BR;
using JALNERO.UI.CampaignManager.Modals.FleetSettings;
using JALNERO.UI.CampaignManager.Modals.TechTree;
using JALNERO.UI.CampaignManager.Shipyard;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using System;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Modals
{
    //manages stuff like the ship design UI when the player clicks the ship design button
    
    public class ModalManager : MonoBehaviour
    {
        /// <summary>
        /// The explicit values with None = 0 make None the default, so currentModal starts as None
        /// and the first change has no panel to hide.
        /// </summary>
        public enum ModalTypes
        {
            None = 0,
            BattleReport = 1,
            Shipyard = 2,
            MissionInfo = 3,
            TechTree = 4,
            Design = 5,
            TurnProcessing = 6,
            PopUpMessage = 7,
            FleetSettings = 8,
            ReverseEngineering = 9,
            HangarConfig = 10,
        }

        /// <summary>
        /// Queried for guided mode, which keeps the starmap shortcuts off and stops the tech tree,
        /// loadout and reverse engineering inputs from being enabled.
        /// </summary>
        public ManagerController managerController;

        public BattleReportController battleReportController;
        public ShipyardController shipyardController;
        public MissionInfoController missionInfoController;
        public TechTreeController techTreeController;
        public LoadoutEditorController loadoutEditorController;
        public TurnProcessingController turnProcessingController;
        public PopUpMessageController popUpMessageController;
        public FleetSettingsController fleetSettingsController;
        public ReverseEngineeringController reverseEngineeringController;
        public HangarFittingListController hangarFittingListController;

        /// <summary>
        /// The visible backdrop is shown behind most modals. The invisible one is used instead only
        /// while turn processing is shown, and None hides both.
        /// </summary>
        public GameObject modalOverlay;
        public GameObject modalOverlayInvisible;

        /// <summary>
        /// Tells activateModal which panel to hide before it shows the next one.
        /// </summary>
        private ModalTypes currentModal;

        private void Awake()
        {
            // Subscribing here makes every modal change, including this object's own close(), go
            // through modalEventHandler. OnDestroy removes the same handler and calls deinit to
            // match the init here.
            SupervisorService.GetInstance().events.CampaignModalChange += modalEventHandler;

            turnProcessingController.init();
        }


        private void OnDestroy()
        {
            SupervisorService.GetInstance().events.CampaignModalChange -= modalEventHandler;

            turnProcessingController.deinit();
        }

        /// <summary>
        /// Requests None through the event rather than calling activateModal, so every subscriber
        /// sees the modal close.
        /// </summary>
        public void close()
        {
            SupervisorService.GetInstance().events.FireCampaignModalChange(ModalTypes.None, null);
        }

        void modalEventHandler(object sender, GameEventModalArgs e)
        {
            activateModal(e.modalType, e.modalDataObject);
        }

        /// <summary>
        /// Switches from the current modal to modalType. The data object must be of the type the
        /// new panel's init takes (BattleReport, IShipyard, StarSystem, State,
        /// CampaignPopUpMessageArgs, StarFleet or ShipStock), or the cast throws
        /// InvalidCastException; Design, TurnProcessing and ReverseEngineering ignore it.
        /// Requesting the type that is already open still deactivates and reactivates its panel and
        /// reruns init, so BattleReport to BattleReport with a new report refreshes the panel.
        /// </summary>
        public void activateModal(ModalTypes modalType, object modalDataObject)
        {
            // The outgoing panel is hidden first; None has no panel, so nothing happens for it.
            switch (currentModal)
            {
                case ModalTypes.BattleReport:
                    battleReportController.gameObject.SetActive(false);
                    break;
                case ModalTypes.Shipyard:
                    shipyardController.gameObject.SetActive(false);
                    break;
                case ModalTypes.MissionInfo:
                    missionInfoController.gameObject.SetActive(false);
                    break;
                case ModalTypes.TechTree:
                    techTreeController.gameObject.SetActive(false);
                    break;
                case ModalTypes.Design:
                    loadoutEditorController.gameObject.SetActive(false);
                    break;
                case ModalTypes.TurnProcessing:
                    // An exception while hiding the turn processing panel is logged with this
                    // object's name and scene instead of propagating, so the method still goes on
                    // to show the new modal.
                    try
                    {
                        turnProcessingController.gameObject.SetActive(false);
                    }catch(Exception e)
                    {
                        Debug.Log(e.Message);
                        Debug.Log(gameObject.name);
                        Debug.Log(gameObject.scene.ToString());
                    }
                    break;
                case ModalTypes.PopUpMessage:
                    popUpMessageController.gameObject.SetActive(false);
                    break;
                case ModalTypes.FleetSettings:
                    fleetSettingsController.gameObject.SetActive(false);
                    break;
                case ModalTypes.ReverseEngineering:
                    reverseEngineeringController.gameObject.SetActive(false);
                    break;
                case ModalTypes.HangarConfig:
                    hangarFittingListController.gameObject.SetActive(false);
                    break;
            }

            // This must be stored before the shortcut check below, which reads the new value.
            currentModal = modalType;

            // Shortcuts are on only with no modal open and outside guided mode; closing to None in
            // guided mode still leaves them off.
            GBInputManager.setCategorySetEnabled("StarmapShortcuts", currentModal == ModalTypes.None && !managerController.InGuidedMode());

            switch (currentModal)
            {
                // Closing leaves no panel active and removes both overlays.
                case ModalTypes.None:
                    modalOverlay.SetActive(false);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.BattleReport:
                    // Each panel is activated before its init, so Unity has already run the
                    // panel's Awake and OnEnable when init receives the data.
                    battleReportController.gameObject.SetActive(true);
                    battleReportController.init((BattleReport)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.Shipyard:
                    shipyardController.gameObject.SetActive(true);
                    shipyardController.shipyardListController.selectShipyard((Core.GameState.Stock.Interfaces.IShipyard)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.MissionInfo:
                    missionInfoController.gameObject.SetActive(true);
                    missionInfoController.init((StarSystem)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.TechTree:
                    techTreeController.gameObject.SetActive(true);
                    techTreeController.init((Core.GameState.State)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);

                    // These inputs are only switched on here and never off in this method, and
                    // guided mode leaves them as they are.
                    if (!managerController.InGuidedMode())
                    {
                        GBInputManager.SetInputEnabled("TechTree", true);
                        GBInputManager.SetInputEnabled("Loadouts", true);
                        GBInputManager.SetInputEnabled("ReverseEngineering", true);
                    }
                    break;
                case ModalTypes.Design:
                    loadoutEditorController.gameObject.SetActive(true);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);

                    if (!managerController.InGuidedMode())
                    {
                        GBInputManager.SetInputEnabled("TechTree", true);
                        GBInputManager.SetInputEnabled("Loadouts", true);
                        GBInputManager.SetInputEnabled("ReverseEngineering", true);
                    }
                    break;
                case ModalTypes.TurnProcessing:
                    // Turn processing shows the invisible overlay in place of the visible one, and
                    // exceptions here are logged the same way as on the hiding side.
                    try
                    {
                        turnProcessingController.gameObject.SetActive(true);
                        modalOverlay.SetActive(false);
                        modalOverlayInvisible.SetActive(true);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                        Debug.Log(gameObject.name);
                        Debug.Log(gameObject.scene.ToString());
                    }
                    break;
                case ModalTypes.PopUpMessage:
                    popUpMessageController.gameObject.SetActive(true);
                    popUpMessageController.init((CampaignPopUpMessageArgs)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.FleetSettings:
                    fleetSettingsController.gameObject.SetActive(true);
                    fleetSettingsController.init((StarFleet)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
                case ModalTypes.ReverseEngineering:
                    reverseEngineeringController.gameObject.SetActive(true);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);

                    if (!managerController.InGuidedMode())
                    {
                        GBInputManager.SetInputEnabled("TechTree", true);
                        GBInputManager.SetInputEnabled("Loadouts", true);
                        GBInputManager.SetInputEnabled("ReverseEngineering", true);
                    }
                    break;
                case ModalTypes.HangarConfig:
                    hangarFittingListController.gameObject.SetActive(true);
                    hangarFittingListController.init((Core.GameState.Stock.ShipStock)modalDataObject);
                    modalOverlay.SetActive(true);
                    modalOverlayInvisible.SetActive(false);
                    break;
            }

            // This fires after the category state above is set, so listeners see the new
            // StarmapShortcuts state.
            SupervisorService.GetInstance().events.FireInputEnableChange("StarmapShortcuts");
        }

        /// <summary>
        /// Lets other code check which modal is open without subscribing to the event.
        /// </summary>
        public ModalTypes GetCurrentModal()
        {
            return currentModal;
        }
    }
}
