/*
 * Row widget with a fill bar that draws a value against its maximum. It uses three images so that
 * a pending change shows as a gain or loss segment, and adds a coloured change label.
 */
using JALNERO.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Common.BarStats {
    public class StatItemGraph : AbstractStatItem
    {     
        public Image graph;
        public Image graphExtra;
        public Image graphLess;
        public TextMeshProUGUI changeValue;
        public Image changeValueArrow;
        public GameObject changeValueContainer;        
        public bool isHealthBar;
        public override void init(StatData stat)        
        {
            isHealthBar = stat.isHealthBar;
            nameText.text = stat.name;
            nameText.color = stat.nameColor;
            value.text = stat.stringValue;
            value.color = stat.valueColor;
            icon.sprite = stat.icon;
            icon.color = stat.iconColor;
            // Both fractions share maximum, so a maximum of 0 gives infinite or NaN fills;
            // StatData.maximum (default 100) must be positive.
            float normalizedValue = (float)(stat.value / stat.maximum);
            float normalizedChange = (float)((stat.change) / stat.maximum);
            // Example with maximum 100, value 60 and change -20: graphLess fills to 0.6 and graph
            // to 0.4, so the 0.4–0.6 band marks the loss. With change +20, graphExtra fills to 0.8
            // while graph stays at 0.6.
            if (normalizedChange<0)
            {
                graphExtra.fillAmount = 0;
                graphLess.fillAmount = normalizedValue;
                graph.fillAmount = normalizedValue + normalizedChange;
                value.color = Colors.getDecreaseColor();
            }else
            if (normalizedChange>0)
            {
                graphExtra.fillAmount = normalizedValue + normalizedChange;
                graphLess.fillAmount = 0;
                graph.fillAmount = normalizedValue;
                value.color = Colors.getIncreaseColor();
            }else
            {
                graphExtra.fillAmount = 0;
                graphLess.fillAmount = 0;
                graph.fillAmount = normalizedValue;
                value.color = Colors.getUnchangedColor();
            }
            // Health bars recolour the main fill by its fraction, using the hull bar palette.
            if (isHealthBar)
            {
                graph.color = Colors.getBarColor(normalizedValue, JALNERO.Core.Bars.Hull);
            }
            toggleTag = stat.toggleTag;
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

    }
}
