using System.Collections.Generic;
using JALNERO.UI.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Widgets.Pagination
{
    /// <summary>
    /// A row of page markers for something with pages: one marker per page, markers of the pages
    /// in view are lit, and clicking a marker goes to its page.
    /// </summary>
    public class PageSelector : MonoBehaviour
    {
        /// <summary>
        /// Inactive marker template; each marker is a clone beside it.
        /// </summary>
        public GameObject pageMarkerTemplate;
        public Color visibleColour = Color.white;
        public Color hiddenColour = new Color(1f, 1f, 1f, 0.3f);

        private IHasPages pages;
        private List<GameObject> markers = new List<GameObject>();

        public void init(IHasPages pages)
        {
            this.pages = pages;

            for (int i = 0; i < markers.Count; i++)
            {
                Destroy(markers[i]);
            }
            markers.Clear();

            if (pageMarkerTemplate != null)
            {
                pageMarkerTemplate.SetActive(false);
                for (int i = 0; i < pages.getPageCount(); i++)
                {
                    GameObject marker = UIController.createFromTemplate(pageMarkerTemplate);
                    PageMarker pageMarker = marker.GetComponent<PageMarker>();
                    if (pageMarker == null)
                    {
                        pageMarker = marker.AddComponent<PageMarker>();
                    }
                    pageMarker.selector = this;
                    pageMarker.page = i;
                    markers.Add(marker);
                }
            }
            updateMarkers();
        }

        public void goToPage(int page)
        {
            if (pages != null)
            {
                pages.goToPage(page);
            }
        }

        private void Update()
        {
            updateMarkers();
        }

        private void updateMarkers()
        {
            if (pages == null)
            {
                return;
            }
            List<int> visible = pages.getVisiblePages();
            for (int i = 0; i < markers.Count; i++)
            {
                Image image = markers[i].GetComponent<Image>();
                if (image != null)
                {
                    image.color = visible != null && visible.Contains(i) ? visibleColour : hiddenColour;
                }
            }
        }
    }

    /// <summary>
    /// A page marker of a PageSelector; a click goes to its page.
    /// </summary>
    public class PageMarker : MonoBehaviour, IPointerClickHandler
    {
        public PageSelector selector;
        public int page;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (selector != null)
            {
                selector.goToPage(page);
            }
        }
    }
}
