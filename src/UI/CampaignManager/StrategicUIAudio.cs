/*
 * Plays the strategic-layer interface sound effects through one AudioSource. Each public play
 * method passes its own clip to playFX, which calls PlayOneShot, so effects can overlap instead of
 * cutting each other off. If a clip is left unassigned, its method does nothing.
 */
using UnityEngine;

namespace JALNERO.UI.CampaignManager
{
    public class StrategicUIAudio : MonoBehaviour
    {
        public AudioSource audioSource;
        public AudioClip hubSelect;
        public AudioClip buildStart;
        public AudioClip buildStartBig;
        public AudioClip listItemSelect;
        public AudioClip researchSelect;
        public AudioClip networkPowerup;
        public AudioClip networkPowerdown;
        public AudioClip turnInitiate;
        public AudioClip setCourse;
        public AudioClip scrap;
        public AudioClip upgrade;
        public AudioClip promote;

        /// <summary>
        /// The null check lets any clip field stay unassigned in the inspector.
        /// </summary>
        private void playFX(AudioClip selectedFX)
        {
            if (selectedFX != null)
            {
                audioSource.PlayOneShot(selectedFX);
            }
        }

        public void playHubSelect()
        {
            playFX(hubSelect);
        }

        public void playBuildStart()
        {
            playFX(buildStart);
        }

        public void playBuildStartBig()
        {
            playFX(buildStartBig);
        }

        public void playListItemSelect()
        {
            playFX(listItemSelect);
        }

        public void playResearchSelect()
        {
            playFX(researchSelect);
        }

        public void playNetworkPowerup()
        {
            playFX(networkPowerup);
        }

        public void playNetworkPowerdown()
        {
            playFX(networkPowerdown);
        }

        public void playTurnInitiate()
        {
            playFX(turnInitiate);
        }

        public void playSetCourse()
        {
            playFX(setCourse);
        }

        public void playScrap()
        {
            playFX(scrap);
        }

        public void playUpgrade()
        {
            playFX(upgrade);
        }

        public void playPromote()
        {
            playFX(promote);
        }
    }
}
