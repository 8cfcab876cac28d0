/*
 * Displays one fighter type's sprite with a count badge.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALNERO.UI.CampaignManager.LoadoutEditor;

namespace JALNERO.UI.CampaignManager.Fitting
{

    public class HangarPreviewButtonItem : MonoBehaviour
    {
        public Image fighterImage;
        public TextMeshProUGUI countText;

        public void init(ShipData fighterData, int count)
        {
            fighterImage.sprite = fighterData.renderedSprite;


            // A count of 1 shows no badge; for example, 3 shows "x3".
            if (count > 1)
            {
                countText.text = "x" + count;
            }
            else
            {
                countText.text = "";
            }

            
        }

    }
}
