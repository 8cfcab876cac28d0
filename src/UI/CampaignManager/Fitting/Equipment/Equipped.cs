/*
 * Shows the header for the port currently selected in the fitting screen: its kind, plus the size
 * for turret ports or the allowed module types for module ports. updateSelf reads the port and
 * ship from the source given to init, so init must run first. clear only hides the panel.
 */
using JALNERO.Core;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Animation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace JALNERO.UI.CampaignManager.Fitting.Equipment
{
    public class Equipped : MonoBehaviour
    {
        public TurretStock ts;
        public TextPrinter portTypeText;
        public TextPrinter portSubtypeText;
        public LocalizedStringTable statStrings;

        IFittingShipSelectionController selectedShipDataSource;
        List<string> portModuleTypeNames;

        public void init(IFittingShipSelectionController selectedShipDataSource)
        {
            this.selectedShipDataSource = selectedShipDataSource;
        }

        public void clear()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// The panel becomes visible even when no port is selected, in which case both texts keep
        /// their previous values.
        /// </summary>
        public void updateSelf()
        {
            this.gameObject.SetActive(true);

            ReplaceMe currentFittingPort = selectedShipDataSource.getSelectedPort();

            if (currentFittingPort != null)
            {
                // The port name stays only for subsystem types other than turret and module, since
                // both cases overwrite it.
                portTypeText.text = currentFittingPort.portName;

                switch (currentFittingPort.subsystemType)
                {
                    case SubsystemTypes.Turret:
                        portTypeText.text = Localize.GetTranslatedText("turret", statStrings, "Turret");
                        // Keys are built from enum names: a size named Small looks up
                        // "portSizeSmall" and falls back to "Small".
                        portSubtypeText.text = Localize.GetTranslatedText("portSize" + currentFittingPort.portSize.ToString(), statStrings, currentFittingPort.portSize.ToString());
                        break;
                    case SubsystemTypes.Module:
                        portTypeText.text = Localize.GetTranslatedText("module", statStrings, "Module");
                        ShipData.Slot fittingSlot = selectedShipDataSource.getSelectedShip().getGameData<ShipData>().getSlot(currentFittingPort.portNumber);
                        portModuleTypeNames = new List<string>();
                        for (int i = 0; i < fittingSlot.portModuleType.Count; i++)
                        {
                            portModuleTypeNames.Add(Localize.GetTranslatedText("moduleType" + fittingSlot.portModuleType[i].ToString(), statStrings, fittingSlot.portModuleType[i].ToString()));
                        }
                        // Translated type names are joined with slashes, for example "Combat /
                        // Support" for a slot allowing two types.
                        portSubtypeText.text = string.Join(" / ", portModuleTypeNames);
                        break;
                }
            }
        }
    }
}
