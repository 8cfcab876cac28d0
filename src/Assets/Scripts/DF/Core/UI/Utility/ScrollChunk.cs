/*
 * Scrolls a row of UI items one item per wheel step by sliding their container so the chosen item
 * sits at the origin, and exposes item positions as pages to a PageSelector. It collects the
 * active children and measures how many fit the viewport on its first Update, so child layout must
 * be in place by then. goToIndex tweens the container and afterwards recomputes the visible-page
 * list that getVisiblePages returns.
 */
using JALNERO.UI.Widgets.Pagination;
using JALNERO.UI.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
namespace Assets.Scripts.DF.Core.UI.Utility
{
    public class ScrollChunk : MonoBehaviour, IScrollHandler, IHasPages
    {
        public RectTransform viewport;
        public RectTransform itemContainer;

        public List<RectTransform> contents;
        public Vector3 targetPosition;

        public int itemIndex;
        public int maxIndex;

        private int oldIndex;
        private int newIndex;
        private bool initialised;

        public PageSelector pageSelector;
        public int itemsInView;

        public void Update()
        {
            // Runs once; children added or toggled later are not picked up.
            if (!initialised) { init(); }
        }

        public void OnScroll(PointerEventData eventData)
        {
            newIndex = itemIndex;
            // An upward wheel step moves to the next item; any other delta, zero included, moves
            // back one.
            if (eventData.scrollDelta.y > 0f)
            {
                newIndex = (newIndex + 1);
            }
            else
            {
                newIndex = (newIndex - 1);
            }
            goToIndex(newIndex);
        }

        private void goToIndex(int requiredIndex)
        {
            itemIndex = requiredIndex;
            // Clamped to 0..maxIndex, so scrolling stops once the final items fill the view.
            itemIndex = Mathf.Clamp(itemIndex, 0, maxIndex);

            // oldIndex starts at 0, so requesting index 0 before any move does nothing.
            if (oldIndex != itemIndex)
            {
                // Negating the item's local position puts that item at the container's origin.
                targetPosition = -contents[itemIndex].localPosition;
                // Cancelling stops an unfinished tween from competing with the new one.
                LeanTween.cancel(itemContainer);
                LeanTween.moveLocal(itemContainer.gameObject, targetPosition, 0.1f).setOnComplete(() =>
                {
                    updateVisiblePages();
                });
                oldIndex = itemIndex;
            }
        }

        public void init()
        {
            contents = new List<RectTransform>();
            int count = itemContainer.childCount;
            for (int i = 0; i < count; ++i)
            {
                if (itemContainer.GetChild(i).gameObject.activeSelf)
                {
                    contents.Add((RectTransform)itemContainer.GetChild(i));
                }
            }
            initialised = true;
            maxIndex = 0;
            itemsInView = 0;

            for (int i = 0; i < contents.Count; i++)
            {
                if (contents[i].localPosition.x >= 0)
                {
                    if (contents[i].localPosition.x < viewport.rect.width)
                    {
                        itemsInView++;
                    }
                }
            }

            // maxIndex comes from the last item beyond the viewport. Example: six items at x
            // 0,100,…,500 with width 300 give itemsInView 3 and last overflow index 5, so maxIndex
            // = 5+1-3 = 3.
            for (int i = 0; i < contents.Count; i++)
            {
                if (contents[i].localPosition.x >= viewport.rect.width)
                {
                    maxIndex = i + 1 - itemsInView;
                }
            }

            updateVisiblePages();

            if (itemsInView < contents.Count) // no point having extra pages if there's nothing to scroll
            {
                if (pageSelector != null)
                {
                    pageSelector.gameObject.SetActive(true);
                    pageSelector.init(this);
                }
            }
            else if (pageSelector != null)
            {
                pageSelector.gameObject.SetActive(false);
            }
        }

        public void goToPage(int requestedPage)
        {
            goToIndex(requestedPage);
        }

        /// <summary>
        /// Counts every item rather than maxIndex+1; goToPage treats a page number as an item
        /// index, which goToIndex clamps.
        /// </summary>
        public int getPageCount()
        {
            return contents.Count; ;
        }

        List<int> _tempVisiblePages;
        public List<int> getVisiblePages()
        {
            return _tempVisiblePages;
        }

        /// <summary>
        /// Uses targetPosition, the tween's destination, so the list reflects where the container
        /// is heading. The same list instance is cleared and refilled, so a caller holding it sees
        /// each update; it is null until init runs.
        /// </summary>
        void updateVisiblePages()
        {
            if (_tempVisiblePages == null) { _tempVisiblePages = new List<int>(); }
            _tempVisiblePages.Clear();

            for (int i = 0; i < contents.Count; i++)
            {
                if (contents[i].localPosition.x + targetPosition.x >= 0)
                {
                    if (contents[i].localPosition.x + targetPosition.x < viewport.rect.width)
                    {
                        _tempVisiblePages.Add(i);
                    }
                }
            }
        }

        public int getCurrentPageIndex()
        {
            return itemIndex;
        }
    }
}
