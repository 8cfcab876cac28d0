/*
 * Shows one ship in stock as a deploy button with its localized name, its sprite and a hull bar.
 * The hull value is read once in init, so each frame the bar shows that stored value against the
 * current maximum hull. A click marks the stock as jump queued and raises a deploy queue add
 * request.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Database.Localization;

namespace JALNERO.UI.Tactical.ShipList
{
    class ShipDeployButton : MonoBehaviour, IPointerClickHandler
    {
        public ShipStock ss;

        public Text text;
        public Image icon;
        public Image healthBar;
        public float hull = 0;

        public void init(ShipStock ss)
        {
            this.ss = ss;
            ShipData s = ss.getGameData<ShipData>();
            text.text = Localize.GetText(s.getTranslationKey("displayName"), s.displayName);
            icon.sprite = s.sprite;

            hull = ss.getHull();
        }

        public void Update()
        {
            // Before init, ss is null and the bar is left untouched.
            if(ss!=null)
            {
                float hullPercent = ((float)hull / (float)ss.getMaxHull());
                healthBar.fillAmount = hullPercent;
                healthBar.color = Colors.getBarColor(hullPercent, Bars.Hull);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData data)
        {
            ss.jumpQueued = true;
            Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ss);
        }
    }
}
