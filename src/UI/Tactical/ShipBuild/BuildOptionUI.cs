/*
 * One clickable entry in the build list for a single loadout. init fills in the icon, name,
 * optional hull name and cost, and stores the BuildQueue that a left click adds the loadout to.
 * Hovering shows the tooltip after a delay and leaving cancels it. UpdateExcess switches between a
 * surplus badge, a shortfall badge or neither.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.ShipBuild;
using JALNERO.UI.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

namespace JALNERO.UI.Tactical.ShipBuild {
    public class BuildOptionUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

        public Image shipIcon;
        public TextMeshProUGUI shipName;
        public TextMeshProUGUI shipHullName;
        public TextMeshProUGUI shipCost;

        ShipData shipData;
        LoadoutData loadoutData;

        BuildQueue buildQueue;

        public ConfigurableAdvancedTooltip toolTip;

        Core.GameState.State state;

        public GameObject excessContainer;
        public GameObject underrunContainer;
        public TextMeshProUGUI excessCount;
        public TextMeshProUGUI underrunCount;

        private void Start()
        {
        }

        private void Update() {
        }

        /// <summary>
        /// Must run before any click, hover or UpdateExcess, since those use the stored loadout and
        /// queue. ShipData is looked up from the preset's prefab name.
        /// </summary>
        public void init(LoadoutData loadout, BuildQueue buildQueue) {
            state = Service<SupervisorService>.GetInstance().match.state;

            shipData = GameDataGlobal.find<ShipData>(loadout.shipPresetData.shipPrefabName);

            shipIcon.sprite = shipData.renderedSprite;

            shipName.text = state.loadoutManager.GetName(loadout, shipData);
            // The hull-name label is optional on the prefab. When present, it is shown only for
            // loadouts that are not the default one.
            if (shipHullName != null)
            {
                if (!state.loadoutManager.IsDefault(loadout))
                {
                    shipHullName.gameObject.SetActive(true);
                    shipHullName.text = Core.Database.Localization.Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName);
                }
                else
                {
                    shipHullName.gameObject.SetActive(false);
                }
            }
            shipCost.text = state.loadoutManager.GetPresetCost(loadout.shipPresetData).ToString();

            this.buildQueue = buildQueue;
            this.loadoutData = loadout;
        }

        public void OnPointerClick(PointerEventData data) {
            // Only the left button queues anything, and each click adds one copy.
            if (data.button == PointerEventData.InputButton.Left) {
                buildQueue.addItem(loadoutData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            toolTip.init(base.transform as RectTransform, loadoutData);
            toolTip.showWithDelay();
        }

        public void OnPointerExit(PointerEventData eventData) {
            toolTip.cancelShow();
        }

        internal void UpdateExcess(Dictionary<ShipData, int> differencesByType)
        {
            // Hulls missing from the dictionary leave the badges as they were. Example: 2 shows
            // the excess badge with "2"; -3 shows the underrun badge with "-3", sign included; 0
            // hides both.
            if (differencesByType.TryGetValue(loadoutData.getShipData(), out int count))
            {
                if (count > 0)
                {
                    excessContainer.SetActive(true);
                    underrunContainer.SetActive(false);
                    excessCount.text = count.ToString();
                }
                else if (count < 0)
                {
                    excessContainer.SetActive(false);
                    underrunContainer.SetActive(true);
                    underrunCount.text = count.ToString();
                }
                else
                {
                    excessContainer.SetActive(false);
                    underrunContainer.SetActive(false);
                }
            }
        }
    }
}
