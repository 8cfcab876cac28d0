/*
 * Shows one ship type's sprite, name and excess count, hiding itself whenever the count is zero or
 * negative.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

namespace JALNERO.Core.Tactical.UI.StationManager
{
    public class ExcessItem : MonoBehaviour
    {
        public Image shipImage;
        public TextMeshProUGUI shipName;
        public TextMeshProUGUI excessCountField;

        public void init(ShipData shipData)
        {
            shipImage.sprite = shipData.renderedSprite;
            shipName.text = shipData.getDisplayName();
        }

        public void manualUpdate(int excessCount)
        {
            // Zero or negative counts hide the row; the active state is checked first so SetActive
            // is only called on a change.
            if (excessCount <= 0)
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if(!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                excessCountField.text = excessCount.ToString();
            }
        }
    }
}
