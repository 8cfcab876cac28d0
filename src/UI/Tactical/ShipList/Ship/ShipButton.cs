using System;
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical.ShipList.Grids;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    // This class manages the functionality of an individual ship button.
    // This includes pulling data for the display and adding mouse / keyboard functionality.
    // The "Ship" prefix is in case a dedicated stack button is created.
    public class ShipButton : MonoBehaviour, IPointerClickHandler, ISelectable, IPointerEnterHandler, IPointerExitHandler, IGridItem
    {
        // Store a reference to the object that is animated when a button pops in.
        public GameObject animatedPart;

        // Each ship button holds a ship stock reference as a way to hold and find the data on what ship in in the ship list.
        public ShipStock ss;

        public ShipButtonInfo shipButtonInfo;

        // The button image that will be displated when the button will allow the ship to be selected/ordered/etc...
        public Image activeButton;

        // The image that will be display when the ship button is greyed out.
        public Image inactiveButton;

        /// <summary>
        /// Starts false, so the first setButtonActive call always switches the images on.
        /// </summary>
        protected bool isActive;

        // The image object of the ship image.
        public Image buttonImage;

        public Button button;

        // The image that shows that the ship is selected.
        public Image selectedImage;

        // The hull of the ship, used to display its health.
        public Hull h;

        public GameObject shipCount;

        public TextMeshProUGUI shipCountAmount;

        public bool firstAnimateStart = true;

        protected IconService iconService;
        protected CommandPointService commandPointService;

        /// <summary>
        /// Used to track if the cursor is over the button.
        /// This helps prevent OnPointerExit events being fired and then calling when the cursor is over another bit of UI.
        /// </summary>
        protected bool isOverButton;

        /// <summary>
        /// True only while subscribed to NewShip, so OnDestroy removes only what was added.
        /// </summary>
        protected bool eventsAdded;

        // This is the reference to all use the functionality for being able to press the same button multiple times in a short burst to trigger multiple click like interactions.
        protected PressTime pressTime;
        public TutorialElement tutorialElement;

        Dictionary<ShipList.ItemActionTypes, Action<ShipStock>> actions = new Dictionary<ShipList.ItemActionTypes, Action<ShipStock>>();
        public LoadoutManager loadoutManager;

        public ShipList shipList;
        int lastSiblingIndex;

        /// <summary>
        /// If firstAnimateStart is false, the pop-in animation is skipped once and the flag is
        /// reset for the next time.
        /// </summary>
        void Start()
        {
            if (firstAnimateStart)
            {
                UIController.startAnimation(gameObject, animatedPart);
            }
            else
            {
                firstAnimateStart = true;
            }

            iconService = Service<IconService>.GetInstance();
            commandPointService = Service<CommandPointService>.GetInstance();
            // pressTime is made in Start, so clicks before Start has run would hit a null
            // reference.
            pressTime = new PressTime();
        }

        public void OnDestroy()
        {
            if (eventsAdded)
            {
                Service<SupervisorService>.GetInstance().events.NewShip -= updateForArrivedShip;
            }
        }

        /// <summary>
        /// Called when the button is disabled.
        /// </summary>
        public void OnDisable()
        {
            // Runs the exit logic so a hidden button does not stay in ShipSelection.overButton.
            OnPointerExit(null);
        }

        public void SetSiblingIndex(int newIndex)
        {
            transform.SetSiblingIndex(newIndex);
            // Stores the index that was set, so callers can compare it without querying the
            // transform.
            lastSiblingIndex = newIndex;
        }

        public int GetLastSiblingIndex()
        {
            return lastSiblingIndex;
        }

        protected void commonInit(ShipStock shipStock)
        {
            loadoutManager = Service<SupervisorService>.GetInstance().match.state.loadoutManager;
        }

        public void SetActions(Dictionary<ShipList.ItemActionTypes, Action<ShipStock>> actions)
        {
            this.actions = actions;
        }

        /// <summary>
        /// The same button type is used in both the battle ship list and the deploy list. The
        /// operating mode decides how it is shown and which tutorial tag it gets.
        /// </summary>
        public virtual void init(ShipStock ss, ShipList parent)
        {
            this.ss = ss;
            shipList = parent;
            commonInit(ss);

            shipButtonInfo.init(ss);

            // If the button is in the ship list...
            if (parent.operatingMode == ShipList.OperatingMode.Active)
            {
                // If the ship is in the battle...
                if (ss.ops != null)
                {
                    // Initialize the hull object.
                    h = ss.ops.getHullObject();

                    shipButtonInfo.setAvailable();
                    setButtonActive();
                }
                else
                {
                    // A ship with no ops has not arrived yet. The button waits for NewShip and
                    // shows as deploying until then.
                    Service<SupervisorService>.GetInstance().events.NewShip += updateForArrivedShip;
                    eventsAdded = true;

                    shipButtonInfo.setDeploying();
                }

                if (tutorialElement != null)
                {
                    tutorialElement.SetTutorialTag(@"shiplist/shipbutton/" + ss.getGameData<ShipData>().getPrefabName());
                }
            }
            else
            {
                shipButtonInfo.setAvailable();
                setButtonActive();

                if (tutorialElement != null)
                {
                    tutorialElement.SetTutorialTag(@"shipdeploylist/shipbutton/" + ss.getGameData<ShipData>().getPrefabName());
                }
            }
        }

        public void updateForArrivedShip(object sender, GameEventArgsOps e)
        {
            // Every new ship raises this event, so only the ship matching this button's stock
            // re-runs init, which then finds ops set.
            if (e.source.databaseShip.shipStock == ss)
            {
                Service<SupervisorService>.GetInstance().events.NewShip -= updateForArrivedShip;
                eventsAdded = false;
                init(e.source.databaseShip.shipStock, shipList);
            }
        }

        public virtual void Update()
        {
            if (ss.ops != null && h != null)
            {
                // Shows health as a fraction of max hull. For example, 250 of 1000 gives 0.25.
                shipButtonInfo.updateHealth((float)h.getHull() / (float)h.getMaxHull());
            }
        }

        public void setButtonInactive()
        {
            if (isActive)
            {
                activeButton.gameObject.SetActive(false);
                inactiveButton.gameObject.SetActive(true);
                isActive = false;
            }
        }

        public void setButtonActive()
        {
            if (!isActive)
            {
                activeButton.gameObject.SetActive(true);
                inactiveButton.gameObject.SetActive(false);
                isActive = true;
            }
        }

        public void DoAction(ShipList.ItemActionTypes at)
        {
            if (actions.ContainsKey(at))
            {
                actions[at](ss);
            }
        }

        public virtual void OnPointerClick(PointerEventData data)
        {
            switch (data.button)
            {
                case PointerEventData.InputButton.Left:
                    // Ship Selection Add / Minus
                    if (button.interactable && isActive)
                    {
                        // The press is recorded before the checks; triple is tested first so it is
                        // not taken for a double.
                        pressTime.recordPress();

                        if (pressTime.triplePress())
                        {
                            DoAction(ShipList.ItemActionTypes.PrimaryTriple);
                            return;
                        }
                        else if (pressTime.doublePress())
                        {
                            DoAction(ShipList.ItemActionTypes.PrimaryDouble);
                            return;
                        }
                        else
                        {
                            DoAction(ShipList.ItemActionTypes.Primary);
                            return;
                        }
                    }
                    break;

                case PointerEventData.InputButton.Middle:
                    break;

                case PointerEventData.InputButton.Right:
                    break;
            }
        }

        // Indicating the mouse is over this ship button.
        public virtual void OnPointerEnter(PointerEventData data)
        {
            isOverButton = true;
            shipButtonInfo.OnDetailsPointerEnter();

            // If the ship isn't added for whatever reason, ingore it.
            if (button.interactable)
            {
                if (ss.ops != null)
                {
                    // Each stock is added only once and placed at the front, so the most recently
                    // hovered ship comes first.
                    if (!ShipSelection.overButton.Contains(ss.ops.databaseShip.shipStock))
                    {
                        ShipSelection.overButton.Insert(0, ss.ops.databaseShip.shipStock);
                    }
                }
            }
        }

        /// <summary>
        /// Cursor is no longer over this ship button.
        /// </summary>
        /// <param name="data"></param>
        public virtual void OnPointerExit(PointerEventData data)
        {
            isOverButton = false;
            shipButtonInfo.OnDetailsPointerExit();

            // ss may still be null when OnDisable runs before init.
            if (ss != null)
            {
                if (ss.ops != null)
                {
                    if (ShipSelection.overButton.Contains(ss.ops.databaseShip.shipStock))
                    {
                        ShipSelection.overButton.Remove(ss.ops.databaseShip.shipStock);
                    }
                }
            }
        }

        public void updateHighlightState()
        {
            if (shipList.operatingMode == ShipList.OperatingMode.Active)
            {
                if (ss.ops != null && ShipSelection.selectedShips.Contains(ss.ops.gameObject))
                {
                    selectedImage.gameObject.SetActive(true);
                }
                else
                {
                    selectedImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // Outside the ship list the selection marker is always hidden.
                if (selectedImage.gameObject.activeSelf)
                {
                    selectedImage.gameObject.SetActive(false);
                }
            }
        }

        public GameObject getGameObject()
        {
            return gameObject;
        }
    }
}
