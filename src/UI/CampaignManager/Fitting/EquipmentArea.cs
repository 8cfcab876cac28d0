/*
 * Keeps the equipment panel of the fitting screen in step with supervisor events. One info panel
 * shows what is fitted on the selected port, and the other shows the candidate equipment. Both
 * read their state from FittingUIService's static selectedFittingPort and selectedEquipment and
 * from the ship held by LoadoutEditorController. Handlers are attached in Start and detached in
 * OnDestroy. The preview methods show an item in one panel for a while, and the matching reset
 * methods rebuild that panel from the stored selection.
 */
using UnityEngine;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.CampaignManager.Fitting.Equipment;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using Supervisor = JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Fitting
{
    public class EquipmentArea : MonoBehaviour
    {
        public LoadoutEditorController loadoutEditorController;
        public GameObject equipmentAreaUI;
        public EquipmentList equipmentList;
        public EquipmentInfo currentEquipmentInfo;
        public EquipmentInfo newEquipmentInfo;

        void Start()
        {
            // A ship change hides the panel, a port change refills both info panels, a turret
            // change refills only the candidate panel, and a completed fitting refreshes the list
            // and the current panel.
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingShipSelectionChange += tidyEquipmentArea;
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingPortSelectionChange += updateFromPortSelection;
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingTurretSelectionChange += updateFromEquipmentSelection;
            
            Service<Supervisor.SupervisorService>.GetInstance().events.PortFitting += updateFromPortFitting;
        }

        void OnDestroy()
        {
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingShipSelectionChange -= tidyEquipmentArea;
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingPortSelectionChange -= updateFromPortSelection;
            Service<Supervisor.SupervisorService>.GetInstance().events.FittingTurretSelectionChange -= updateFromEquipmentSelection;
            
            Service<Supervisor.SupervisorService>.GetInstance().events.PortFitting -= updateFromPortFitting;
        }

        /// <summary>
        /// Public because LoadoutEditorController calls it directly with null arguments when it is
        /// enabled, to start with the panel hidden.
        /// </summary>
        public void tidyEquipmentArea(object sender, GameEventArgs e)
        {
            equipmentAreaUI.SetActive(false);
            this.currentEquipmentInfo.otherSideContainer.SetActive(false);
        }
        
        void updateFromPortSelection(object sender, GameEventArgs e)
        {
            if (FittingUIService.selectedFittingPort != null)
            {
                equipmentAreaUI.SetActive(true);
                // The candidate selection is reset to whatever is already fitted on the new port,
                // so both panels start out showing the same item.
                FittingUIService.selectedEquipment = this.loadoutEditorController.getSelectedShip().getAttachment<StockItemAttachable>(FittingUIService.selectedFittingPort.portNumber);
                updateCurrentEquipmentArea();
                updateNewEquipmentArea();
            }
        }

        void updateFromEquipmentSelection(object sender, GameEventArgs e)
        {
            updateNewEquipmentArea();
        }

        /// <summary>
        /// Reads selectedFittingPort.portNumber without a null check, so each caller first checks
        /// that a port is selected.
        /// </summary>
        void updateCurrentEquipmentArea()
        {
            var stockItem = this.loadoutEditorController.getSelectedShip()
                .getAttachment<StockItemAttachable>(FittingUIService.selectedFittingPort.portNumber);
            this.currentEquipmentInfo.updateSelf(stockItem);
            this.equipmentList.updateList();
        }
        
        void updateNewEquipmentArea()
        {
            this.newEquipmentInfo.updateSelf(FittingUIService.selectedEquipment);
            this.equipmentList.updateList();
        }

        /// <summary>
        /// Clears the port through the controller, which also updates FittingUIService and fires
        /// FittingPortSelectionChange.
        /// </summary>
        public void close()
        {
            this.equipmentAreaUI.SetActive(false);
            loadoutEditorController.setSelectedPort(null);
        }

        /// <summary>
        /// The change button on the current panel is closed after every fitting. The current panel
        /// is rebuilt only while a port is still selected.
        /// </summary>
        void updateFromPortFitting(object sender, GameEventArgs e)
        {
            Debug.Log(FittingUIService.selectedFittingPort);
            
            this.equipmentList.updateList();
            Debug.Log(FittingUIService.selectedFittingPort);
            this.currentEquipmentInfo.closeChangeButton();
            Debug.Log(FittingUIService.selectedFittingPort);
            if (FittingUIService.selectedFittingPort != null)
            {
                updateCurrentEquipmentArea();
            }
        }

        /// <summary>
        /// Shows a stock item in the candidate panel without changing
        /// FittingUIService.selectedEquipment; newItemPreviewReset restores the stored selection.
        /// </summary>
        public void newItemPreview(StockItemAttachable stockItem)
        {
            this.newEquipmentInfo.updateSelf(stockItem);
        }
        public void newItemPreviewReset()
        {
            updateNewEquipmentArea();
        }
        
        public void hardpointPreview(StockItemAttachable stockItem)
        {
            this.currentEquipmentInfo.updateSelf(stockItem);
        }

        /// <summary>
        /// Puts the current panel back to the item actually fitted on the selected port, and does
        /// nothing when no port is selected.
        /// </summary>
        public void hardpointPreviewReset()
        {
            if (FittingUIService.selectedFittingPort != null)
            {
                updateCurrentEquipmentArea();
            }
        }
    }
}
