using JALNERO.Core;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.PortList
{
    /// <summary>
    /// Button for one hardpoint port of the selected ship; clicking selects the port and hovering
    /// previews what is fitted there.
    /// </summary>
    public class PortButton : MonoBehaviour, IPointerClickHandler, ISelectable, IPointerEnterHandler, IPointerExitHandler
    {
        //data
        public ShipStock ss;
        public ReplaceMe fittingPort;
        public PortList listManager;

        public EquipmentArea equipmentAreaController;
        public Image selectedImage;
        public GameObject go;
        public Hull h;

        private StockItemAttachable stockItem;
        private IFittingShipSelectionController shipSelectController;

        public PortContentsDisplay portContentsDisplay;

        /// <summary>
        /// Initializer with reference to the replaceMe data object
        /// </summary>
        public void init(ReplaceMe rm, IFittingShipSelectionController ssc)
        {
            shipSelectController = ssc;

            Debug.Log(portContentsDisplay);
            Debug.Log(listManager);
            Debug.Log(listManager.getFittingController());
            // listManager must be set before init, since the selected ship comes from its fitting
            // controller.
            portContentsDisplay.init(rm, listManager.getFittingController().getSelectedShip());

            //we dont find a stock item by default, by ops doesnt have a stock item value.
            if (rm.subsystemType == SubsystemTypes.Turret)
            {
                //draw from turret stock
                TurretStock ts = listManager.getFittingController().getSelectedShip().getAttachment<TurretStock>(rm.portNumber);
                if (ts != null)
                {
                    stockItem = ts;
                }
            }
            else if (rm.subsystemType == SubsystemTypes.Module)
            {
                //draw from module stock
                ModuleStock ms = ModuleStock.getAttachment(listManager.getFittingController().getSelectedShip(), rm.portNumber);
                if (ms != null)
                {
                    stockItem = ms;
                }
            }

            // Stored last; highlight and clicks compare against this port.
            fittingPort = rm;
        }

        /// <summary>
        /// Fired when the mouse clicks this canvas, select this port and refresh the list highlights
        /// </summary>
        /// <param name="data"></param>
        public void OnPointerClick(PointerEventData data)
        {
            // The selection is set first so the highlight refresh below sees the new port.
            shipSelectController.setSelectedPort(fittingPort);

            listManager.updateSelectedStates();
        }

        /// <summary>
        /// Part of the event system, this is triggered when we hover over buttons
        /// </summary>
        /// <param name="data"></param>
        public void OnPointerEnter(PointerEventData data)
        {
            equipmentAreaController.hardpointPreview(stockItem);

            shipSelectController.setHoverPort(fittingPort);
        }

        public void OnPointerExit(PointerEventData data)
        {
            equipmentAreaController.hardpointPreviewReset();

            // Clearing the hover port on exit prevents a stale preview.
            shipSelectController.setHoverPort(null);
        }


        public void updateHighlightState()
        {
            // Compared by reference with the globally selected fitting port.
            bool fittingPortSelected = FittingUIService.selectedFittingPort == fittingPort;

            //module type
            if (fittingPort.subsystemType == SubsystemTypes.Module)
            {
                if (fittingPortSelected)
                {
                    selectedImage.gameObject.SetActive(true);
                    return;
                }
                else
                {
                    selectedImage.gameObject.SetActive(false);
                    return;
                }
            }

            //otherwise, non-module type
            if (fittingPortSelected)
            {
                selectedImage.gameObject.SetActive(true);
            }
            else
            {
                selectedImage.gameObject.SetActive(false);
            }
        }
    }
}
