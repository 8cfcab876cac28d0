/*
 * Drives one network status icon on a starmap link. It shows the network's power supply and use,
 * switches between the ok and overloaded looks, animates in and out, and recolours the link line
 * through Links. NetworkStarmapUIController calls init on each update in which the link is
 * visible, and DeactivateIfOn otherwise. lastActiveState and lastNetworkHealth remember the
 * previous call, so animations and recolouring run only when something changes.
 */
using JALNERO.Core.Starmap;
using JALNERO.UI.Animation;
using JALNERO.UI.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.Tactical.Tutorial;

namespace JALNERO.UI.CampaignManager.Starmap.Network
{
    public class NetworkStatusIcon : MonoBehaviour
    {
        //References:
        public Image borderOk;
        public Image borderBad;
        public GameObject networkOkText;
        public GameObject networkBadText;
        public TextMeshProUGUI powerDescriptionText;
        public LocalizedStringTable strategicStringTable;
        public GameObject details;
        /// <summary>
        /// Whether the icon was shown after the last init or DeactivateIfOn call.
        /// </summary>
        public bool lastActiveState = false;
        public TutorialElement tutorialElement;

        //State:
        public StarSystem[] betweenStarSystems;
        private NetworkManager.Network network;
        private IGBAnimation ourAnimation;
        private IGBAnimation[] badBorderAnimation;
        private Links linksManager;
        /// <summary>
        /// Health seen by the previous call; starts true so the first overload triggers the
        /// blinking border.
        /// </summary>
        public bool lastNetworkHealth = true;
        private bool hadFirstInit = false;

        public void init(NetworkManager.Network network, StarSystem[] betweenStarSystems, Links linksManager)
        {
            this.network = network;
            this.betweenStarSystems = betweenStarSystems;
            this.linksManager = linksManager;
            // Animation components are looked up once and cached.
            if (ourAnimation == null)
            {
                ourAnimation = GetComponent<IGBAnimation>();
            }
            if (badBorderAnimation == null)
            {
                badBorderAnimation = borderBad.gameObject.GetComponents<IGBAnimation>();
            }

            int totalPowerUse = network.GetTotalUsage();
            int totalPowerSupply = network.GetTotalSupply();

            // The format string from the Strategic table receives supply as {0} and use as {1}.
            // The entry must exist, since a missing entry makes GetEntry return null and this line
            // throw.
            powerDescriptionText.text = string.Format(strategicStringTable.GetTable().GetEntry("networkInfoPowerStatus").LocalizedValue, totalPowerSupply, totalPowerUse);

            // Three cases: no supply and no use hides the icon, use above supply means overloaded,
            // and anything else is healthy. For example, supply 5 with use 6 is bad, and supply 5
            // with use 5 is ok.
            if(totalPowerUse == 0 && totalPowerSupply == 0)
            {
                DeactivateIfOn();
            }
            else if (totalPowerUse > totalPowerSupply)
            {
                this.ActivateIfOff();
                networkOkText.SetActive(false);
                networkBadText.SetActive(true);
                borderOk.gameObject.SetActive(false);
                borderBad.gameObject.SetActive(true);
                if (lastNetworkHealth)
                {  //Play the border-blinking animation, but only when it was finished to a non-blinking state before.
                    for (int b = 0; b < badBorderAnimation.Length; b++)
                    {
                        badBorderAnimation[b].PlayBackwards();
                    }
                    // The link takes the bad colour only on the change from healthy to overloaded.
                    linksManager.RevealNewColor(betweenStarSystems[0], betweenStarSystems[1], Links.lineColNetworkedBad);
                }
                lastNetworkHealth = false;
            }
            else
            {
                this.ActivateIfOff();
                networkOkText.SetActive(true);
                networkBadText.SetActive(false);
                borderOk.gameObject.SetActive(true);
                if (!lastNetworkHealth)
                {   //Play the border-self-coloring animation, but only after the border went to a state with blinking.
                    for (int b = 0; b < badBorderAnimation.Length; b++)
                    {
                        badBorderAnimation[b].Play();
                    }
                }
                else
                {
                    if (!lastActiveState && borderBad.gameObject.activeSelf)
                    {   //Robustness: deactivate the bad state of the animation, if it's still on (can happen since the HUb's power-state changes independently.)
                        borderBad.gameObject.SetActive(false);
                    }
                }
                if (!lastNetworkHealth || !lastActiveState)
                {
                    // The link gets the networked colour when recovering from overload or when the
                    // icon was hidden before.
                    linksManager.RevealNewColor(betweenStarSystems[0], betweenStarSystems[1], Links.lineColNetworked);
                }
                lastNetworkHealth = true;
            }
            // The details panel is collapsed on every init.
            details.SetActive(false);

            // Plays the hide or show animation only when the shown state changes.
            if (totalPowerUse == 0 && totalPowerSupply == 0)
            {
                if (lastActiveState == true)
                {
                    ourAnimation.Play();
                    lastActiveState = false;
                }
            }
            else
            {
                if (lastActiveState == false)
                {
                    this.gameObject.SetActive(true);
                    ourAnimation.PlayBackwards();
                    lastActiveState = true;
                }
            }

            //Set TutorialElement refname
            if (!hadFirstInit)
            {
                tutorialElement.SetTutorialTag("starmap/networkStatusIcon/" + betweenStarSystems[0].refName + "/" + betweenStarSystems[1].refName);
            }
            hadFirstInit = true;
        }

        /// <summary>
        /// Turns the Status Icon ON, if it was not anyway. The Icon will not re-set its animation-progress, if it was active already.
        /// </summary>
        public void ActivateIfOff()
        {
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
                // PlayBackwards is the direction used when showing; DeactivateIfOn uses Play when
                // hiding.
                ourAnimation.PlayBackwards();
            }
        }

        /// <summary>
        /// Turns the Status Icon OFF, if it was not anyway.
        /// </summary>
        public void DeactivateIfOn()
        {
            if (this.gameObject.activeSelf)
            {
                ourAnimation.Play();
            }
            // Restores the plain link colour only if the icon was shown, then resets the state so
            // a later overload blinks again.
            if (this.lastActiveState == true)
            {
                linksManager.RevealNewColor(betweenStarSystems[0], betweenStarSystems[1], Links.lineCol);
            }
            lastActiveState = false;
            lastNetworkHealth = true;
        }
    }
}
