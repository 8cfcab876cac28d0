/*
 * Builds the list of screen resolutions as dropdown menu items each time it is enabled and writes
 * the chosen width and height into the OptionsService draft. Old items are destroyed before new
 * ones are made from the template, and each item carries its width and height as data that
 * resolutionSelected reads back.
 */
using JALNERO.Sys;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.SystemMenus
{
    class ResolutionSelectController : MonoBehaviour
    {
        public GameObject resolutionList;
        public GameObject resolutionTemplate;
        public List<GameObject> resolutionListItems = new List<GameObject>();
        public Text resolutionDropdownText;

        void OnEnable()
        {
            updateResolutionList();
        }

        public void resolutionSelected(object data)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            // data is the two-element list set on each item: index 0 is the width and index 1 the
            // height.
            var selectedRes = (List<int>)data;
            optionsService.tempOptions.screenWidth = selectedRes[0];
            optionsService.tempOptions.screenHeight = selectedRes[1];
        }

        public void updateResolutionList()
        {
            OptionsService optionsService = Service<OptionsService>.GetInstance();
            for (int i = 0; i < resolutionListItems.Count; i++)
            {
                Destroy(resolutionListItems[i]);
            }
            resolutionListItems.Clear();
            var callback = new Widgets.Dropdown.MenuItem.DataDelegate(resolutionSelected);
            // Only modes with exactly the current refresh rate are listed, widest first; unlike
            // OptionsController there is no 1 Hz tolerance.
            var resolutions = Screen.resolutions.Where(x => x.refreshRateRatio.value == Screen.currentResolution.refreshRateRatio.value).OrderByDescending(x => x.width).ToArray();
            for (int i = 0; i < resolutions.Length; i++)
            {
                var newResolutionListItem = UIController.createFromTemplate(resolutionTemplate);
                var menuItem = newResolutionListItem.GetComponent<Widgets.Dropdown.MenuItem>();
                // A 1920 by 1080 mode at 60 Hz is labelled "1920 x 1080 x 60" and carries {1920,
                // 1080}.
                menuItem.label.text = resolutions[i].width.ToString() + " x " + resolutions[i].height.ToString() + " x " + resolutions[i].refreshRateRatio.value.ToString();
                menuItem.data = new List<int>() { resolutions[i].width, resolutions[i].height };
                menuItem.init(callback);
                resolutionListItems.Add(newResolutionListItem);
            }
            resolutionDropdownText.text = optionsService.tempOptions.screenWidth.ToString() + " x " + optionsService.tempOptions.screenHeight.ToString();
        }
    }
}
