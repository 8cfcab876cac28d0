/*
 * Drives a fighter control that is shown only for ships whose hangar capacity is above zero.
 * initOps stores the ship's ops and subscribes to the supervisor's launch start and complete
 * events. It also passes ops to the launch and select child buttons and sets the highlight; a ship
 * without capacity gets a hidden object and no subscriptions. Launch events from every ship arrive
 * here and are filtered by their source, switching the spinner and icon between the launching and
 * ready looks. updateHighlightState reads how many launched fighters are selected to colour the
 * button and to enable the select button.
 */
using JALNERO.UI.Interfaces;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipList
{
    public class FightersButton : MonoBehaviour, ISelectable
    {
        public OperationsControl ops;
        public Image spinner;
        public Image icon;
        public Image buttonImage;
        public Image selectedImage;
        public FighterLaunchButton fighterLaunchButton;
        public FighterSelectButton fighterSelectButton;
        /// <summary>
        /// Records whether initOps subscribed, so OnDestroy removes only handlers that were added.
        /// </summary>
        bool eventsAdded = false;
        public void init()
        {
            setReady();
        }

        public void initOps(OperationsControl ops)
        {
            this.ops = ops;
            // Zero or negative capacity hides the control; the events are then never subscribed
            // and eventsAdded stays false.
            if(ops.databaseShip.shipData.hangerCapacity > 0)
            {
                Service<SupervisorService>.GetInstance().events.LaunchStart += updateForLaunchStart;
                Service<SupervisorService>.GetInstance().events.LaunchComplete += updateForLaunchComplete;
                eventsAdded = true;
                gameObject.SetActive(true);
                // Must follow SetActive(true), because updateHighlightState does nothing while the
                // object is inactive.
                updateHighlightState();
                fighterLaunchButton.ops = this.ops;
                fighterSelectButton.ops = this.ops;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        void OnDestroy()
        {
            if(eventsAdded)
            {
                Service<SupervisorService>.GetInstance().events.LaunchStart -= updateForLaunchStart;
                Service<SupervisorService>.GetInstance().events.LaunchComplete -= updateForLaunchComplete;
            }
        }

        public void updateForLaunchComplete(object sender, GameEventArgsOps e)
        {
            // The event is shared by all ships, so only launches from this button's ship change
            // its look.
            if (e.source == ops)
            {
                setReady();
            }
        }
        public void updateForLaunchStart(object sender, GameEventArgsOps e)
        {
            if(e.source == ops)
            {
                setLaunching();
            }
        }

        public void setReady()
        {
            spinner.enabled = false;
            spinner.gameObject.SetActive(false);
            spinner.color = new Color(1, 1, 1, 0);
            icon.color = new Color(1, 1, 1, 1);
        }

        public void setLaunching()
        {
            spinner.enabled = true;
            spinner.gameObject.SetActive(true);
            spinner.color = new Color(1, 1, 1, 1);
            // The icon dims to half alpha while launching and returns to full alpha in setReady.
            icon.color = new Color(1, 1, 1, 0.5f);
        }

        public void updateHighlightState()
        {
            if (gameObject.activeSelf)
            {
                int amSelected = ShipSelection.areSelected(ops.hangar.hangarGroupLaunched);
                // A fully selected launched group lights the button, as with 3 of 3; the > 0 check
                // stops an empty group (0 == 0) from counting as selected.
                if (amSelected == ops.hangar.hangarGroupLaunched.Count && amSelected > 0)
                {
                    selectedImage.gameObject.SetActive(true);
                    buttonImage.color = Colors.shipButtonOn;
                }
                else if (amSelected > 1)
                {
                    // Reached when part of the group is selected, as with 2 of 3; a single
                    // selected fighter out of several falls through to the off look.
                    selectedImage.gameObject.SetActive(true);
                    buttonImage.color = Colors.shipButtonOn;
                }
                else
                {
                    selectedImage.gameObject.SetActive(false);
                    buttonImage.color = Colors.shipButton;
                }
                // With no fighters out, the select button is disabled, so FighterSelectButton
                // ignores clicks.
                if (ops.hangar.hangarGroupLaunched.Count == 0)
                {
                    fighterSelectButton.button.interactable = false;
                }
                else
                {
                    fighterSelectButton.button.interactable = true;
                }
            }
        }
    }
}
