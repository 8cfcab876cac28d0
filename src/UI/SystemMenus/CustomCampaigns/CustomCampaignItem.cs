/*
 * Fills one campaign row from a CampaignPackage and forwards clicks to its list controller, which
 * then marks the row through setSelected.
 */
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALNERO.UI.SystemMenus.CustomCampaigns
{
    public class CustomCampaignItem : MonoBehaviour
    {
        public Image image;
        public TextMeshProUGUI campaignName;
        public TextMeshProUGUI details;
        public TextMeshProUGUI description;
        public CustomCampaignListController customCampaignListController;
        public CampaignData campaignData;
        public GameObject selected;

        /// <summary>
        /// Name and description come from Localize.GetText, given a translation key from the
        /// campaign data plus the data's own text. Author name and email are joined with " - ", so
        /// a name and an email give "name - email". When both are empty, the details text keeps the
        /// template's value, and a package without an image keeps the template sprite.
        /// </summary>
        public void init(CampaignPackage campaignPackage)
        {
            campaignData = campaignPackage.campaignData;
            campaignName.text = Localize.GetText(campaignData.getTranslationKey("displayName"), campaignData.displayName);

            if (campaignData.campaignAuthorName != "" || campaignData.campaignAuthorEmail != "")
            {
                List<string> detailsList = new List<string>();
                if (campaignData.campaignAuthorName != "")
                {
                    detailsList.Add(campaignData.campaignAuthorName);
                }
                if (campaignData.campaignAuthorEmail != "")
                {
                    detailsList.Add(campaignData.campaignAuthorEmail);
                }
                details.text =  string.Join(" - ", detailsList.ToArray());
            }

            
            description.text = Localize.GetText(campaignData.getTranslationKey("campaignDescription"), campaignData.campaignDescription);

            Sprite s = campaignPackage.getCampaignImage();
            if (s != null)
            {
                image.sprite = s;
            }

            // Rows start unselected; only the controller changes the marker afterwards.
            selected.SetActive(false);
        }

        /// <summary>
        /// Needs customCampaignListController assigned; the controller decides which rows are
        /// marked.
        /// </summary>
        public void selectCampaign()
        {
            customCampaignListController.selectCampaign(campaignData);
        }
        public void setSelected(bool isSelected)
        {
            selected.SetActive(isSelected);
        }
    }
}
