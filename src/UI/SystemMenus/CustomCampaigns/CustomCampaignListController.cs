/*
 * Rebuilds the campaign selection menu each time it is enabled, listing user campaigns and
 * selectable stock campaigns from CampaignPackage under two containers. Rows are cloned from a
 * template and call back into selectCampaign. That method records the choice, marks the matching
 * row in both lists and enables the start button. startClicked hands the chosen campaign id to the
 * home screen controller, and cancelClicked returns the system menu to its NewGame state.
 */
using JALNERO.Core.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.SystemMenus.CustomCampaigns
{
    public class CustomCampaignListController : MonoBehaviour
    {
        public CustomCampaignItem userCampaignItemTemplate;
        public CustomCampaignItem stockCampaignItemTemplate;
        public GameObject userCampaignListContainer;
        public GameObject stockCampaignListContainer;
        CampaignData selectedCampaign;

        public HomeScreenMenuController homeScreenMenuController;
        public SystemMenuController systemMenuController;

        public Button startButton;
        public GameObject noCampaigns;



        public GameObject customTab;

        /// <summary>
        /// Hides the custom tab in demo runs. CampaignPackage.init runs before its dictionaries are
        /// read. Selection is reset and the start button hidden before old rows are cleared, so the
        /// button stays hidden until a new pick.
        /// </summary>
        public void OnEnable()
        {
            if (JALNERO.Service<JALNERO.Sys.SystemService>.GetInstance().runAsDemo())
            {
                customTab.SetActive(false);
            }
            else
            {
                customTab.SetActive(true);
            }


            CampaignPackage.init();

            userCampaignItemTemplate.gameObject.SetActive(false);
            stockCampaignItemTemplate.gameObject.SetActive(false);
            noCampaigns.SetActive(false);

            selectCampaign(null);
            startButton.gameObject.SetActive(false);



            clearList();



            // The empty-list notice depends only on user campaigns; stock campaigns are listed
            // regardless.
            foreach (KeyValuePair<string, CampaignPackage> entry in CampaignPackage.customCampaigns)
            {
                addCampaignItemToList(entry.Value, userCampaignListContainer.gameObject.transform);
            }

            if (CampaignPackage.customCampaigns.Count == 0)
            {
                noCampaigns.SetActive(true);
            }




            foreach (KeyValuePair<string, CampaignPackage> entry in CampaignPackage.stockCampaigns)
            {
                if (entry.Value.campaignData.isSelectable == true)
                {
                    // Campaigns flagged hideInBuilds still appear when running in the editor.
                    if (entry.Value.campaignData.hideInBuilds == false || Application.isEditor)
                    {
                        addCampaignItemToList(entry.Value, stockCampaignListContainer.gameObject.transform);
                    }
                }
            }


        }

        /// <summary>
        /// Both lists clone stockCampaignItemTemplate; listParent decides which container gets the
        /// row.
        /// </summary>
        private void addCampaignItemToList(CampaignPackage cp, Transform listParent)
        {
            GameObject campaignItem = UIController.createFromTemplate(stockCampaignItemTemplate.gameObject, true, true);
            campaignItem.transform.SetParent(listParent);
            CustomCampaignItem oi = campaignItem.GetComponent<CustomCampaignItem>();
            oi.init(cp);
        }


        /// <summary>
        /// Includes inactive rows and skips each list's template. Destroy takes effect at the end
        /// of the frame, so the old rows still exist while the rest of OnEnable runs.
        /// </summary>
        private void clearList()
        {
            CustomCampaignItem[] childItems = userCampaignListContainer.GetComponentsInChildren<CustomCampaignItem>(true);

            for (int i = 0; i < childItems.Length; i++)
            {
                if (childItems[i] != userCampaignItemTemplate)
                {
                    Destroy(childItems[i].gameObject);
                }
            }

            childItems = stockCampaignListContainer.GetComponentsInChildren<CustomCampaignItem>(true);

            for (int i = 0; i < childItems.Length; i++)
            {
                if (childItems[i] != stockCampaignItemTemplate)
                {
                    Destroy(childItems[i].gameObject);
                }
            }


        }


        /// <summary>
        /// A null argument clears every mark and only makes the start button non-interactable,
        /// leaving its visibility as it was. Only active rows are searched, so inactive templates
        /// are not touched.
        /// </summary>
        public void selectCampaign(CampaignData cd)
        {
            selectedCampaign = cd;

            CustomCampaignItem[] childItems = userCampaignListContainer.GetComponentsInChildren<CustomCampaignItem>();

            for (int i = 0; i < childItems.Length; i++)
            {
                if (childItems[i] != userCampaignItemTemplate)
                {
                    if (childItems[i].campaignData == cd)
                    {
                        childItems[i].setSelected(true);
                    }
                    else
                    {
                        childItems[i].setSelected(false);
                    }
                }
            }

            childItems = stockCampaignListContainer.GetComponentsInChildren<CustomCampaignItem>();

            for (int i = 0; i < childItems.Length; i++)
            {
                if (childItems[i] != userCampaignItemTemplate)
                {
                    if (childItems[i].campaignData == cd)
                    {
                        childItems[i].setSelected(true);
                    }
                    else
                    {
                        childItems[i].setSelected(false);
                    }
                }
            }

            if (cd != null)
            {
                startButton.gameObject.SetActive(true) ;
                startButton.interactable = true;
            }
            else
            {
                startButton.interactable = false;

            }
        }

        /// <summary>
        /// selectedCampaign is set whenever the start button is interactable, since
        /// selectCampaign(null) disables the button.
        /// </summary>
        public void startClicked()
        {
            homeScreenMenuController.launchCustomCampaignGame(selectedCampaign.campaignId);
        }

        /// <summary>
        /// Hides this menu, then switches the system menu back to its NewGame state.
        /// </summary>
        public void cancelClicked()
        {
            gameObject.SetActive(false);
            systemMenuController.setState(SystemMenuController.States.NewGame);
        }
    }
}
