/*
 * Shows one seat of a squadron in a hangar slot. When member i exists, the light is on and filled
 * by that member's hull fraction; otherwise it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class HangarItemUnit : MonoBehaviour
    {
        public Image activeLight;
        /// <summary>
        /// Caches the light's active state so SetActive only runs on a change.
        /// </summary>
        bool state = true;
        Squadron squadron;

        public void init(Squadron s, int i)
        {
            squadron = s;

            // With 2 members, seat index 2 fails 2 < 3 and its light turns off.
            if (s.members.Count < i + 1)
            {
                setLight(false);
            }
            else
            {
                setLight(true);
                // A hull of 30 out of 120 gives a fill of 0.25, which is also used to pick the bar
                // color.
                float health = (float)squadron.members[i].getHull() / (float)squadron.members[i].getMaxHull();
                activeLight.fillAmount = health;
                activeLight.color = Colors.getBarColor(health, Bars.Hull);
            }
        }

        void setLight(bool lightState)
        {
            if (lightState != state)
            {
                activeLight.gameObject.SetActive(lightState);
                state = lightState;
            }
        }
    }
}
