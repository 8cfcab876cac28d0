/*
 * Every frame, shows exactly one of three containers: no-yard when the manager has no yard data,
 * busy when its queue has items, otherwise idle. In the busy state it also shows the front item's
 * sprite and fills the bar with that item's completion amount. Containers are toggled only when
 * the wanted one is not already active.
 */
using UnityEngine;
using UnityEngine.UI;

using JALNERO.Core.Tactical.ShipBuild;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.Tactical.ShipBuild {
    public class BuildProgressUIController : MonoBehaviour {

        public BuildManager buildManager;
        public ShipStock shipyard;

        public Image barValue;
        public Image itemImage;

        public GameObject busyContainer;
        public GameObject idleContainer;
        public GameObject noYardContainer;

        [Header("Inactive BG")]
        public CanvasGroup inactiveBg;
        public float targetInactiveBgAlpha;

        public void init(ShipStock shipyard, BuildManager buildManager) {
            this.buildManager = buildManager;
            this.shipyard = shipyard;
        }

        public void Update() {
            if (buildManager.shipYardData == null)  {
                if (!noYardContainer.activeSelf) {
                    busyContainer.SetActive(false);
                    idleContainer.SetActive(false);
                    noYardContainer.SetActive(true);
                }
                // Returning early keeps the queue from being read when the station has no yard
                // data.
                return;
            }

            if (buildManager.buildQueue.buildQueueItems.Count > 0) {
                if (!busyContainer.activeSelf) {
                    busyContainer.SetActive(true);
                    idleContainer.SetActive(false);
                    noYardContainer.SetActive(false);
                }

                // The sprite is assigned only when it differs from the front item's sprite.
                if (itemImage.sprite != buildManager.buildQueue.buildQueueItems[0].shipData.renderedSprite) {
                    itemImage.sprite = buildManager.buildQueue.buildQueueItems[0].shipData.renderedSprite;
                }

                barValue.fillAmount = buildManager.buildQueue.buildQueueItems[0].getCompletionAmount();

            }
            else {
                if (!idleContainer.activeSelf) {
                    busyContainer.SetActive(false);
                    idleContainer.SetActive(true);
                    noYardContainer.SetActive(false);
                }
            }
        }
    }
}
