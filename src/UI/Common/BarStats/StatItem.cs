/*
 * Row widget showing a name, a text value, an optional icon and an optional change indicator. The
 * StatData overload is the one the list controller calls through AbstractStatItem; the string
 * overload fills only the basic text and sprite.
 */
using JALNERO.Core;
using TMPro;
using UnityEngine;

namespace JALNERO.UI.Common.BarStats {
    public class StatItem : AbstractStatItem{
        public TextMeshProUGUI changeValue;
        public UnityEngine.UI.Image changeValueArrow;
        public GameObject changeValueContainer;
        /// <summary>
        /// Sets only the name, the value text and the sprite, leaving colours, the toggle tag and
        /// the change indicator untouched.
        /// </summary>
        public void init(string name, Sprite spr, string value)
        {
            this.nameText.text = name;
            this.value.text = value;
            this.icon.sprite = spr;
        }

        public override void init(StatData stat)
        {
            nameText.text = stat.name;
            nameText.color = stat.nameColor;
            value.text = stat.stringValue;            
            value.color = stat.valueColor;
            // A null icon hides the icon object; the icon != null check lets prefabs without an
            // icon widget skip this step.
            if (stat.icon != null)
            {
                icon.sprite = stat.icon;
                icon.color = stat.iconColor;                
                icon.gameObject.SetActive(true);
            }else
            if (icon!=null)
            {                
                icon.gameObject.SetActive(false);
            }
            if (changeValueContainer != null)
            {
                // The sign of change picks the colour: change 3 shows stringChange in green, -3
                // shows it in red, and 0 hides the whole indicator.
                if (stat.change != 0)
                {
                    changeValueContainer.SetActive(true);
                    changeValue.text = stat.stringChange;

                    if (stat.change > 0)
                    {
                        changeValue.color = Color.green;
                        changeValueArrow.color = Color.green;
                    }
                    else
                    {
                        changeValue.color = Color.red;
                        changeValueArrow.color = Color.red;
                    }
                }
                else
                {
                    changeValueContainer.SetActive(false);
                }
            }
            toggleTag = stat.toggleTag; 
        }

    }
}
