/*
 * Shows one shipyard's build panel: a list of buildable loadouts, plus that shipyard's build queue
 * with a highlighted current item and blank placeholders padding it to a fixed number of slots.
 * init stores the shipyard and its BuildManager, fills in the header, then calls initList, which
 * creates the options and then calls rebuildQueue. rebuildQueue runs again whenever a
 * BuildQueueChange event names this shipyard. It hides the old queue rows and destroys them one
 * second later. The unlocked-ship count is cached so that re-enabling the panel rebuilds the
 * option list only when the tech state has changed. The dimming background eases toward alpha 0
 * while the queue has items and toward 1 when it is empty.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Events;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.ShipBuild;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JALNERO.UI.Tactical.ShipBuild {
    public class BuildManagerUIController : MonoBehaviour {

        /// <summary>
        /// All data is read from this manager: initList reads shipYardData and rebuildQueue reads
        /// buildQueue.
        /// </summary>
        public BuildManager buildManager;

        public Dictionary<ShipStock, List<BuildData>> shipYardData;
        public ShipStock shipyard;

        public TextMeshProUGUI systemName;
        public Image stationImage;

        public BuildOptionUI buildItemTemplate;
        public BuildQueueUIItem buildQueueItemTemplate;
        public BuildQueueUIItem currentItemTemplate;
        public GameObject blankTemplate;

        public List<BuildOptionUI> listedBuildableItems = new List<BuildOptionUI>();
        public List<BuildQueueUIItem> listedBuildQueueItems = new List<BuildQueueUIItem>();
        public List<GameObject> blankItems = new List<GameObject>();
        public List<BuildQueueUIItem> listedBuildQueueItemsToDestroy = new List<BuildQueueUIItem>();
        public List<GameObject> blankItemsToDestroy = new List<GameObject>();
        /// <summary>
        /// Caps the rows for queue entries, not counting the current item, and sets how many slots
        /// blanks fill: with 1 row there are 3 blanks.
        /// </summary>
        public int maxQueueItems = 4;

        /// <summary>
        /// Row for queue index 0. It is kept across rebuilds while it still refers to the same
        /// BuildQueueItem and has not completed.
        /// </summary>
        public BuildQueueUIItem currentItem;

        public GameObject noShipyardsMessage;
        public GameObject interfaceContainer;

        /// <summary>
        /// Snapshot taken in init and compared in OnEnable to decide whether the option list is
        /// stale.
        /// </summary>
        private int lastUnlockedShipsCount;
        private int unlockedShipsCount;

        [Header("Inactive BG")]
        public CanvasGroup inactiveBg;
        public float targetInactiveBgAlpha;

        /// <summary>
        /// Start dereferences buildManager, so init must be called before the object's first frame.
        /// </summary>
        public void init(ShipStock shipyard, BuildManager buildManager) {
            this.buildManager = buildManager;
            this.shipyard = shipyard;
            // The station sprite comes from the shipyard's own ShipData. The system name uses a
            // localized starmap key and falls back to the raw location name.
            this.stationImage.sprite = shipyard.getGameData<JALNERO.Core.Data.Ship.ShipData>().renderedSprite;

            var starmapTranslationKey = Service<SupervisorService>.GetInstance().match.state.campaignPackage.starmapData
                .getStarmapDataTranslationKey(shipyard.getLocation().refName) + "/displayName";
            systemName.text = Core.Database.Localization.Localize.GetText(
                starmapTranslationKey,
                shipyard.getLocation().name);
            
            // Passes the manager's shipyard rather than the parameter; if it is null, no list is
            // built.
            setupForShipyard(buildManager.shipyard);

            // Taken after the list is built, so the next OnEnable rebuilds only if unlocks change
            // after this point.
            lastUnlockedShipsCount = Service<SupervisorService>.GetInstance().match.state.tech.getAllUnlockedShipsCount(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
        }

        /// <summary>
        /// Templates are hidden so that only their clones appear. If the queue already has items, a
        /// change is fired for this shipyard so they get drawn.
        /// </summary>
        private void Start() {
            buildItemTemplate.gameObject.SetActive(false);
            buildQueueItemTemplate.gameObject.SetActive(false);
            currentItemTemplate.gameObject.SetActive(false);
            blankTemplate.SetActive(false);

            Service<SupervisorService>.GetInstance().events.BuildQueueChange += buildQueueChangeHandler;

            if (buildManager.buildQueue.buildQueueItems.Count > 0) {
                Service<GameEvents>.GetInstance().FireBuildQueueChange(this.shipyard);
            }

        }

        private void OnEnable()
        {
            // Snapping to the target means a reopened panel does not fade from a stale alpha.
            inactiveBg.alpha = targetInactiveBgAlpha;

            unlockedShipsCount = Service<SupervisorService>.GetInstance().match.state.tech.getAllUnlockedShipsCount(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
            // shipyard is null until init runs, so an OnEnable that comes before init skips the
            // rebuild.
            if (shipyard != null && unlockedShipsCount != lastUnlockedShipsCount) {
                initList(shipyard);
                lastUnlockedShipsCount = unlockedShipsCount;
            }
        }

        public void Update() {
            // Exponential easing: at 60 fps each frame closes about 10/60, or one sixth, of the
            // remaining gap.
            inactiveBg.alpha = Mathf.Lerp(inactiveBg.alpha, targetInactiveBgAlpha, Time.deltaTime*10);
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the shared event from calling into a destroyed object.
            Service<SupervisorService>.GetInstance().events.BuildQueueChange -= buildQueueChangeHandler;
        }

        public void buildQueueChangeHandler(object sender, Core.Events.Args.GameEventArgs e) {
            // Every controller receives every queue change, so changes for other shipyards are
            // ignored.
            if (e.ss == this.shipyard) {
                this.rebuildQueue(e.ss);
            }
        }

        public void setupForShipyard(ShipStock newShipyard) {
            if (newShipyard != null) {

                initList(newShipyard);

            }
        }

        public void initList(ShipStock newShipyard) {
            var shipsData = buildManager.shipYardData;
            // Old options are destroyed first so repeated calls do not duplicate entries. Null or
            // empty yard data shows the no-shipyards message instead.
            this.clearBuildableList();
            if (shipsData != null && shipsData.Count > 0) {
                noShipyardsMessage.SetActive(false);
                interfaceContainer.SetActive(true);

                // A hull is listed only if it is unlocked for the local player and its weight
                // class is one the yard supports. Each of its loadouts then gets its own option.
                var weightClasses = this.buildManager.getWeightClasses(shipsData);
                foreach (var kvp in Core.Data.Ship.ShipData.list) {
                    if (Service<SupervisorService>.GetInstance().match.state.tech.isUnlocked(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, kvp.Value)) {
                        if (weightClasses.Contains(kvp.Value.weightClass)) {
                            List<Core.Data.LoadoutData> loadouts = Service<SupervisorService>.GetInstance().match.state.loadoutManager.GetLoadouts(kvp.Value.prefabName, Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
                            for (int i = 0; i < loadouts.Count; i++) {
                                var item = UIController.createFromTemplate(buildItemTemplate.gameObject, true, true).GetComponent<BuildOptionUI>();
                                item.init(loadouts[i], buildManager.buildQueue);
                                listedBuildableItems.Add(item);
                            }
                        }
                    }
                }
                this.rebuildQueue(newShipyard);
            }
            else {
                noShipyardsMessage.SetActive(true);
                interfaceContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Example: queue [A×3, B×1, C×2]. The current item shows A. Rows are A (3 copies, so it
        /// qualifies), B and C, giving 3 rows and 1 blank. Entries beyond maxQueueItems rows get no
        /// row.
        /// </summary>
        public void rebuildQueue(ShipStock newShipyard) {
            clearQueueList();

            var currentQueue = buildManager.buildQueue;

            for (int i = 0; i < currentQueue.buildQueueItems.Count; i++) {

                if (i == 0) {
                    if (currentItem != null) {
                        // A completed item destroys itself in finishDisplayedItem, and a different
                        // front item needs a fresh entry animation, so either case creates a new
                        // current row.
                        if (currentItem.isInCompletedState || currentItem.buildQueueItem != currentQueue.buildQueueItems[i]) {
                            currentItem = null;
                        }
                    }
                    if (currentItem == null) {
                        currentItem = UIController.createFromTemplate<BuildQueueUIItem>(currentItemTemplate.gameObject, true, true);
                        currentItem.gameObject.SetActive(true);
                        currentItem.init(currentQueue.buildQueueItems[i]);
                    }
                }

                // The front entry also gets a row when more copies wait behind the one being
                // built.
                if ((i == 0 && currentQueue.buildQueueItems[i].buildCount > 1) || (i > 0)) {
                    if (listedBuildQueueItems.Count < maxQueueItems) {
                        BuildQueueUIItem queueItem = UIController.createFromTemplate<BuildQueueUIItem>(buildQueueItemTemplate.gameObject, true, true);
                        queueItem.init(currentQueue.buildQueueItems[i]);
                        listedBuildQueueItems.Add(queueItem);
                    }
                }
            }

            // Rows never exceed maxQueueItems, so this is simply the number of empty slots.
            updateBlanks(Mathf.Max(0, Mathf.Abs(maxQueueItems - listedBuildQueueItems.Count)));

            // Hidden old rows are moved to the end of the sibling order, behind the new rows and
            // blanks, until they are destroyed.
            if (listedBuildQueueItemsToDestroy.Count > 0) {
                for (int i = 0; i < listedBuildQueueItemsToDestroy.Count; i++) {
                    listedBuildQueueItemsToDestroy[i].transform.SetAsLastSibling();
                }

                // Unscaled time, so cleanup still happens while the game is paused. The call
                // destroys every row pending at that moment, including rows from later rebuilds.
                LeanTween.delayedCall(1.0f, clearQueueListAfterDelay).setIgnoreTimeScale(true);
            }

            // The background dims only when this shipyard has nothing queued.
            if (buildManager.buildQueue.buildQueueItems.Count > 0) {
                targetInactiveBgAlpha = 0;
            }
            else {
                targetInactiveBgAlpha = 1;
            }
        }

        public void clearBuildableList() {
            for (int i = 0; i < listedBuildableItems.Count; i++) {
                Destroy(listedBuildableItems[i].gameObject);
            }
            listedBuildableItems.Clear();
        }

        /// <summary>
        /// Trims blanks from the end, keeping index i only while i &lt; required. Example: 3 blanks
        /// with 1 required destroys indexes 1 and 2.
        /// </summary>
        private void updateBlanks(int required) {

            if (required < blankItems.Count) {
                // The scratch list is reused, so it is cleared first. Removal happens in a second
                // loop so the scan over blankItems is not disturbed.
                blankItemsToDestroy.Clear();
                for (int i = 0; i < blankItems.Count; i++) {
                    if (i + 1 > required) {
                        blankItemsToDestroy.Add(blankItems[i]);
                    }
                }

                for (int i = 0; i < blankItemsToDestroy.Count; i++) {
                    blankItems.Remove(blankItemsToDestroy[i]);
                    Destroy(blankItemsToDestroy[i]);
                }
            }
            else if (required > blankItems.Count) {
                int diff = (required - blankItems.Count);
                for (int i = 0; i < diff; i++) {
                    blankItems.Add(UIController.createFromTemplate(blankTemplate, true, true));
                }
            }

            // All blanks move to the end so they always follow the real rows.
            for (int i = 0; i < blankItems.Count; i++) {
                blankItems[i].transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Rows are hidden now and destroyed later by clearQueueListAfterDelay.
        /// </summary>
        public void clearQueueList() {
            for (int i = 0; i < listedBuildQueueItems.Count; i++) {
                listedBuildQueueItems[i].gameObject.SetActive(false);
                listedBuildQueueItemsToDestroy.Add(listedBuildQueueItems[i]);
            }
            listedBuildQueueItems.Clear();
        }

        public void clearQueueListAfterDelay() {
            for (int i = 0; i < listedBuildQueueItemsToDestroy.Count; i++) {
                Destroy(listedBuildQueueItemsToDestroy[i].gameObject);
            }
            listedBuildQueueItemsToDestroy.Clear();
        }


        /// <summary>
        /// Forwards the per-hull difference counts to every listed option.
        /// </summary>
        public void UpdateExcessItems(Dictionary<JALNERO.Core.Data.Ship.ShipData, int> differencesByType)
        {
            foreach (var item in listedBuildableItems)
            {
                item.UpdateExcess(differencesByType);
            }
        }
    }
}
