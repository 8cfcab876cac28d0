/*
 * One row of a build queue: either the displayed current item, with a progress bar and animated
 * entry and exit, or a plain row with a count label. Update watches the item's buildCount. For the
 * displayed item, a drop marks the item completed, fires a queue change, and animates the row out
 * before destroying it. That change leads the panel controller to create a new current row.
 * Hovering shows the cancel button, and the click handlers forward cancel and promote to the item.
 */
using JALNERO.Core.Supervisor;
using UnityEngine;
namespace JALNERO.UI.Tactical.ShipBuild {
    using UnityEngine.UI;
using UnityEngine.EventSystems;

using JALNERO.Core.Tactical.ShipBuild;

    public class BuildQueueUIItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public BuildQueueItem buildQueueItem;

        public Text itemName;
        public Image itemImage;
        public Image progressBar;
        public Image progressBarOuter;
        public GameObject cancelButton;
        
        /// <summary>
        /// When true, the row acts as the current item: it hides the count label, tracks progress
        /// and plays entry and exit animations.
        /// </summary>
        public bool isDisplayedItem = false;
        /// <summary>
        /// Horizontal distance, in local units, that the image slides during entry and exit.
        /// </summary>
        public float swipeDistance = 50;

        public bool isInCompletedState = false;

        private int lastBuildCount;

        public void init(BuildQueueItem bqi) {
            bool isNew = false;
            // Re-initialising with the same item counts as not new, so the entry animation is
            // skipped.
            if (buildQueueItem != bqi) {
                isNew = true;
            }
            buildQueueItem = bqi;
            updateName();
            itemImage.sprite = bqi.shipData.renderedSprite;
            progressBar.fillAmount = 0;
            // Baseline used by Update to detect a change in the copy count.
            lastBuildCount = bqi.buildCount;

            if (isDisplayedItem) {
                showDisplayedItem(isNew);
            }
        }

        void Start() {

        }

        /// <summary>
        /// Example: the current item with 3 copies shows "2", the copies after the one in progress;
        /// any other item with 3 shows "3". A count of 1 and the displayed row show no label.
        /// </summary>
        void updateName() {
            if (buildQueueItem.buildCount == 1 || isDisplayedItem) {
                itemName.gameObject.SetActive(false);
            }
            else {
                if (buildQueueItem.isCurrentItem()) {
                    if (buildQueueItem.buildCount > 1) {
                        itemName.gameObject.SetActive(true);
                        itemName.text = (buildQueueItem.buildCount - 1).ToString();
                    }
                }
                else {
                    itemName.gameObject.SetActive(true);
                    itemName.text = buildQueueItem.buildCount.ToString();
                }
            }
        }

        private void Update() {
            if (buildQueueItem != null) {
                if (isDisplayedItem) {

                    // A lower count means one copy finished. isInCompletedState makes finishing
                    // happen only once while the exit animation plays.
                    if (!isInCompletedState && lastBuildCount > buildQueueItem.buildCount) {
                        finishDisplayedItem();
                    }

                    if (isInCompletedState) {
                        progressBar.fillAmount = 1.0f;
                    }
                    else {
                        if (buildQueueItem != null) {
                            progressBar.fillAmount = buildQueueItem.getCompletionAmount();
                        }
                    }

                    // Keeps the baseline current so the next drop is detected.
                    if (lastBuildCount != buildQueueItem.buildCount) {
                        lastBuildCount = buildQueueItem.buildCount;
                    }
                }
                else {
                    // Plain rows only refresh their label when the count changes.
                    if (lastBuildCount != buildQueueItem.buildCount) {
                        updateName();
                        lastBuildCount = buildQueueItem.buildCount;
                    }
                }

                // Runs only while the outer bar's visibility differs from isDisplayedItem, then
                // sets it from whether the item is currently being built.
                if ((progressBarOuter.gameObject.activeSelf != this.isDisplayedItem)) {
                    progressBarOuter.gameObject.SetActive(buildQueueItem.isCurrentItem());
                }
            }
        }

        public void showDisplayedItem(bool isNew) {
            if (isNew) {
                // Moves the row ahead of its siblings before sliding the image in.
                this.transform.SetAsFirstSibling();

                if (this.gameObject.activeInHierarchy) {
                    // The image is shifted right by swipeDistance and made transparent. The tweens
                    // below then fade it in and slide it back over 0.3 s, ignoring time scale; the
                    // target x is computed after the shift, so it ends at the original position.
                    itemImage.transform.localPosition = new Vector3(itemImage.transform.localPosition.x + swipeDistance, itemImage.transform.localPosition.y, itemImage.transform.localPosition.z);
                    itemImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    LeanTween.alpha(itemImage.transform as RectTransform, 1.0f, 0.3f).setIgnoreTimeScale(true);
                    LeanTween.moveLocal(itemImage.gameObject, new Vector3(itemImage.transform.localPosition.x - swipeDistance, itemImage.transform.localPosition.y, itemImage.transform.localPosition.z), 0.3f).setEase(LeanTweenType.easeOutQuad).setIgnoreTimeScale(true);
                }
            }
        }

        public void finishDisplayedItem() {

            this.isInCompletedState = true;
            // Fired before the exit animation so the panel can show the next current item while
            // this row fades out.
            Service<SupervisorService>.GetInstance().events.FireBuildQueueChange(buildQueueItem.buildQueue.shipStock);

            if (this.gameObject.activeInHierarchy) {
                LeanTween.alpha(itemImage.transform as RectTransform, 0.0f, 0.3f).setIgnoreTimeScale(true);
                LeanTween.alpha(progressBar.transform as RectTransform, 0.0f, 0.3f).setIgnoreTimeScale(true);
                progressBarOuter.color = Color.clear;
                // The row destroys itself when the slide finishes. Inactive rows are destroyed at
                // once because no animation is played.
                LeanTween.moveLocal(itemImage.gameObject, new Vector3(itemImage.transform.localPosition.x - swipeDistance, itemImage.transform.localPosition.y, itemImage.transform.localPosition.z), 0.3f).setEase(LeanTweenType.easeInQuad).setOnComplete(()=> { Destroy(this.gameObject); }).setIgnoreTimeScale(true);
            }
            else {
                Destroy(this.gameObject);
            }
        }

        public void clickCancel() {
            buildQueueItem.cancel();
        }

        public void clickPromote() {
            buildQueueItem.bringToTop();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            cancelButton.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            cancelButton.SetActive(false);
        }
    }
}
