/*
 * A modal holding one BuildManagerUIController per shipyard, each cloned from the template by
 * addBuildUi. Enabling slides it down from above the screen. closeModal slides it back up and then
 * deactivates it. toggle, open and close only fire a tactical modal change event and do not move
 * the panel themselves. UpdateExcessItems adds every queued count into the per-hull differences
 * before passing them to each controller.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALNERO.UI.Tactical.StationManager {
    using Core.GameState.Stock;
    using Core.Tactical.ShipBuild;
    using Core.Starmap;
    using Core.Supervisor;
    using JALNERO.Tactical.UI.Modals;

    using ShipBuild;
    using Core.Data.Ship;

    public class BuildQueuesUI : MonoBehaviour {

        public BuildManagerUIController queueItemTemplate = null;

        private List<StarSystem> neighbouringSystems;
        private List<BuildManagerUIController> queues;

        public void Awake()
        {
            queueItemTemplate.gameObject.SetActive(false);
        }
        public void OnEnable()
        {
            // Starting one screen height up and cancelling running tweens stops a pending close
            // from deactivating the panel after it reopens.
            gameObject.transform.localPosition = new Vector3(0, Screen.height, 0);
            LeanTween.cancel(gameObject);
            LeanTween.moveLocal(gameObject, Vector3.zero, 0.2f).setIgnoreTimeScale(true);
        }

        public void closeModal() {
            LeanTween.cancel(gameObject);
            LeanTween.moveLocal(gameObject, new Vector3(0, Screen.height, 0), 0.2f).setOnComplete(() => { gameObject.SetActive(false); }).setIgnoreTimeScale(true);
        }

        public void toggle() {
            // Visibility is judged by whether this object is active.
            if (this.gameObject.activeSelf) {
                close();
            }
            else {
                open();
            }
        }

        public void open() {
            Service<SupervisorService>.GetInstance().events.FireTacticalModalChange(TacticalModalManager.TacticalModalTypes.BuildQueues, null);
        }

        public void close() {
            Service<SupervisorService>.GetInstance().events.FireTacticalModalChange(TacticalModalManager.TacticalModalTypes.None, null);
        }

        public void addBuildUi(ShipStock shipyard, BuildManager buildManager) {
            BuildManagerUIController ctrl = UIController.createFromTemplate<BuildManagerUIController>(queueItemTemplate.gameObject, true, true);
            ctrl.init(shipyard, buildManager);

            if (queues == null) {
                queues = new List<BuildManagerUIController>();
            }
            queues.Add(ctrl);
        }

        /// <summary>
        /// Example: {Frigate: -2} with a queue holding Frigate×3 becomes +1 and shows as excess 1.
        /// Only hulls already in the dictionary are adjusted, and the passed dictionary itself is
        /// modified.
        /// </summary>
        public void UpdateExcessItems(Dictionary<ShipData, int> differencesByType)
        {
            for(int i = 0; i < queues.Count; ++i)
            {
                for (int j = 0; j < queues[i].buildManager.buildQueue.buildQueueItems.Count; ++j)
                {
                    if (differencesByType.ContainsKey(queues[i].buildManager.buildQueue.buildQueueItems[j].shipData))
                    {
                        differencesByType[queues[i].buildManager.buildQueue.buildQueueItems[j].shipData] += queues[i].buildManager.buildQueue.buildQueueItems[j].buildCount;
                    }
                }
            }

            for(int i = 0; i < queues.Count; ++i)
            {
                queues[i].UpdateExcessItems(differencesByType);
            }
        }
    }
}
