/*
 * Fills one row describing a location effect: its localized name, colours from the effect's
 * bgColor, the icon and signed value of its significant stat, two tooltips, and an icon for each
 * required station with its fulfilment state. LocationEffectList creates rows from a hidden
 * template and passes the ShipData of the station at the location, or null when there is none.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.Buttons;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class LocationEffectItem : MonoBehaviour
    {
        private LocationEffect locationEffect;
        public TextMeshProUGUI effectName;
        public Image icon;
        public Image border;
        public Image background;
        public TextMeshProUGUI effectValue;
        public GameObject requirementContainer;
        public LocationEffectRequirementItem locationEffectRequirementItemTemplate;
        private List<LocationEffectRequirementItem> requiredListItems = new List<LocationEffectRequirementItem>();

        public ConfigurableTooltip descriptionToolTip;
        public ConfigurableTooltip valueToolTip;

        public void Awake()
        {
            // The template is hidden; only the clones made from it are shown.
            locationEffectRequirementItemTemplate.gameObject.SetActive(false);
        }

        public void init(LocationEffect locationEffect, ShipData locationStation)
        {
            this.locationEffect = locationEffect;

            effectName.text = Localize.GetText(locationEffect.getTranslationKey("displayName"), locationEffect.displayName);
            border.color = this.locationEffect.bgColor;
            // The background uses the border's hue at 30% alpha.
            background.color = new Color(this.locationEffect.bgColor.r, this.locationEffect.bgColor.g, this.locationEffect.bgColor.b, 0.3f);
            
            StatInfoAttribute valueStat = locationEffect.strategicEffect.getSignificantField();
            
            icon.sprite = Service<IconService>.GetInstance().getStatIcon(valueStat.icon);
            float value = locationEffect.strategicEffect.getSignificantFieldValue(valueStat);

            // Percent stats are stored as fractions. 0.15 becomes 15 and shows as "+15%". Values
            // of zero or below get no plus sign: 0 shows as "0%" and -0.05 as "-5%".
            if (valueStat.unit == "%")
            {
                value *= 100;
            }

            effectValue.text = (value > 0 ? "+" : "") + value.ToString() + valueStat.unit;
            
            descriptionToolTip.setLabel(Localize.GetText(locationEffect.getTranslationKey("description"), locationEffect.description));
            valueToolTip.setLabel(valueStat.statName);

            // List all the station requirements, with "locked" icon overlays if not fulfilled
            for (int i = 0; i < requiredListItems.Count; i++)
            {
                Destroy(requiredListItems[i].gameObject);
            }
            requiredListItems.Clear();

            if (locationEffect.requiredStations.Count > 0)
            {
                for (int i = 0; i < locationEffect.requiredStations.Count; i++)
                {
                    LocationEffectRequirementItem leri = UIController.createFromTemplate<LocationEffectRequirementItem>(locationEffectRequirementItemTemplate.gameObject, true, true);
                    leri.init(locationEffect, i);
                    requiredListItems.Add(leri);
                    // Check if locationStation fulfills this requirement
                    if (locationStation == null)
                    {
                        leri.setFulfilled(false, false);
                    }
                    else
                    {
                        // If the station's prefab is in the list, its own entry gets a tick and
                        // every other entry fades as unneeded. For example, with required [A, B]
                        // and station B, A fades and B is ticked. If the prefab is not in the
                        // list, or there is no station, every entry is unticked at full opacity.
                        if (locationEffect.requiredStations.Contains(locationStation.getPrefabName()))
                        {
                            if (locationEffect.requiredStations[i] == locationStation.getPrefabName())
                            {
                                leri.setFulfilled(true, false);
                            } else
                            {
                                // If a specific variant (upgrade tier) of a station is required, but also a higher variant is available
                                leri.setFulfilled(false, true);
                            }
                        } else
                        {
                            leri.setFulfilled(false, false);
                        }
                    }
                }
                requirementContainer.SetActive(true);
            }
            else
            {
                requirementContainer.SetActive(false);
            }
        }
    }
}
