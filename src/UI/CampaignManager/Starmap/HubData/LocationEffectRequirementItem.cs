/*
 * Shows one station that a location effect requires. init looks up the ShipData named at the given
 * index of requiredStations for the icon and localized tooltip. setFulfilled shows the state
 * chosen by LocationEffectItem.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class LocationEffectRequirementItem : MonoBehaviour
    {
        public Image requirementIcon;
        public ConfigurableTooltip configurableTooltip;
        public GameObject tick;
        public CanvasGroup canvasGroup;

        public void init(LocationEffect locationEffect, int requirementIndex)
        {
            // The index must be valid for requiredStations, and the named ship data must exist.
            ShipData shipData = GameDataGlobal.find<ShipData>(locationEffect.requiredStations[requirementIndex]);

            requirementIcon.sprite = shipData.renderedSprite;
            configurableTooltip.setLabel(Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName));           
        }

        /// <summary>
        /// There are three states: fulfilled gives a tick at full opacity, unneeded gives no tick
        /// at half opacity, and neither gives no tick at full opacity. unneeded is ignored when
        /// fulfilled is true.
        /// </summary>
        public void setFulfilled(bool fulfilled, bool unneeded)
        {
            if (fulfilled)
            {
                tick.SetActive(true);
                canvasGroup.alpha = 1;
            }
            else
            {
                if (unneeded)
                {
                    tick.SetActive(false);
                    canvasGroup.alpha = 0.5f;
                }
                else
                {
                    tick.SetActive(false);
                    canvasGroup.alpha = 1;
                }
            }
        }

    }
}
