/*
 * Base for each row in a bar-stat list: holds the icon, name and value widgets plus a toggle tag,
 * and tints all three background images with one colour.
 */
using JALNERO.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Common.BarStats {
	public abstract class AbstractStatItem:MonoBehaviour,IStatItem
    {
		public Image icon;
        public TextPrinter nameText;
        public TextMeshProUGUI value;
		public string toggleTag="";

		public Image iconBg;
		public Image nameTextBg;
		public Image valueBg;

		public abstract void init(StatData statData);
        public void setColor(Color c)
        {
			iconBg.color = c;
			nameTextBg.color = c;
			valueBg.color = c;
        }
    }
}
