/*
 * A grid item that stands for a group of ship stocks sharing one loadout. It shows their count,
 * the highest rank among them and their average hull, and it can expand to reveal a grid of the
 * individual ships. init must run before Update, because Update reads the ship list set there. A
 * double press toggles expansion. A single press runs the Primary action at once in Active mode;
 * in Deploy mode it is held until Update sees that the double-press window has passed. Actions
 * come from the owner through SetActions, and the details panel itself belongs to shipButtonInfo.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GBInput;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical.ShipList.Grids;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class ShipButtonStack :  MonoBehaviour, ISelectable, IGridItem, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The stocks in this stack; setShips keeps this list in step with the owner's list.
        /// </summary>
        public List<ShipStock> ss = new List<ShipStock>();

        /// <summary>
        /// Starts empty, so DoAction does nothing until SetActions supplies handlers.
        /// </summary>
        private Dictionary<ShipList.ItemActionTypes, Action<List<ShipStock>>> actions = new Dictionary<ShipList.ItemActionTypes, Action<List<ShipStock>>>();

        public GameObject animatedPart = null;

        public LoadoutData forLoadout;
        public ShipButtonInfo shipButtonInfo;

        public bool expanded = false;

        public Image activeButton;
        public Image inactiveButton;
        protected bool isActive;

        public Image selectedImage;
        public Image selectedPartialImage;

        public Button button;
        public GameObject shipCount;
        public TextMeshProUGUI shipCountAmount;

        public ShipList shipSubList;
        public GameObject expandArrowContainer;

        public IGrid stackContentsGrid;

        //Status trackers
        protected bool isOverDetails = false;
        protected bool isOverButton = false;
        protected bool eventsAdded = false;
        protected PressTime pressTime;

        //Tutorial elements
        public TutorialElement tutorialElement;

        /// <summary>
        /// Records only indices set through SetSiblingIndex; reordering done directly on the
        /// transform is not reflected here.
        /// </summary>
        private int lastSiblingIndex;

        //Add a mirror for shipsubslist's shiplist. This is used for context awareness.
        public ShipList shipList;

        // Start is called before the first frame update
        void Start()
        {
            //Check for animating components
            UIController.startAnimation(this.gameObject, animatedPart);

            pressTime = new PressTime();

            // The expand arrow stays hidden until the pointer enters or the stack is expanded.
            expandArrowContainer.SetActive(false);
        }

        public void OnDestroy()
        {
        }

        public void OnDisable()
        {
            OnPointerExit(null);
        }
        

        public void ToggleExpand()
        {
            expanded = !expanded;
            UpdateExpandedState(expanded);
        }

        public void UpdateExpandedState(bool newState)
        {
            // The expand event is fired only for a non-empty stack, with the selection group of
            // the first ship's ops, or of null when that ship has none.
            if (ss.Count > 0)
            {
                if (ss[0].ops != null)
                {
                    Service<SupervisorService>.GetInstance().events.FireSelectionGroupItemExpand(ShipSelection.findSelectionGroup(ss[0].ops));
                }
                else
                {
                    Service<SupervisorService>.GetInstance().events.FireSelectionGroupItemExpand(ShipSelection.findSelectionGroup(null));
                }
            }
            // Collapsing hides the arrow unless the pointer is still over the button.
            if (!newState && !isOverButton)
            {
                expandArrowContainer.SetActive(false);
            }

            // Expanding shows and animates the contents grid. Collapsing hands the grid to
            // UIController.HideElement together with shipList.TriggerListUpdate.
            if (newState == true)
            {
                //Expand the individual ships
                stackContentsGrid.GetTransform().gameObject.SetActive(true);
                UIController.startAnimation(stackContentsGrid.GetTransform().gameObject);
            }
            else
            {
                UIController.HideElement(stackContentsGrid.GetTransform().gameObject, shipList.TriggerListUpdate);
            }
        }


        public bool IsForLoadout(LoadoutData loadoutData)
        {
            // A stack matches either the very same loadout object or any loadout whose ship preset
            // matches.
            return forLoadout == loadoutData || forLoadout.shipPresetData.Matches(loadoutData.shipPresetData);
        }

        public void SetActions(Dictionary<ShipList.ItemActionTypes, Action<List<ShipStock>>> actions)
        {
            this.actions = actions;
        }

        public void SetSiblingIndex(int newIndex)
        {
            transform.SetSiblingIndex(newIndex);
            lastSiblingIndex = newIndex;
        }

        public int GetLastSiblingIndex()
        {
            return lastSiblingIndex;
        }

        public virtual void init(LoadoutData loadout, ShipList parent)
        {
            //Setup details panel, which is in a foldout window on the ship button
            shipButtonInfo.init(loadout);
            forLoadout = loadout;
            shipList = parent;

            // The tutorial tag prefix depends on the list's mode. For a loadout refName X, it is
            // "shiplist/shipbuttongroup/X" in Active mode and "shipdeploylist/shipbuttongroup/X"
            // otherwise.
            if (parent.operatingMode == ShipList.OperatingMode.Active)
            {
                if (tutorialElement != null)
                {
                    tutorialElement.SetTutorialTag("shiplist/shipbuttongroup/" + loadout.refName);
                }
            }
            else
            {
                if(tutorialElement != null)
                {
                    tutorialElement.SetTutorialTag("shipdeploylist/shipbuttongroup/" + loadout.refName);
                }
            }
        }

        public void UpdateRankIcon()
        {
            if (ss.Count > 0)
            {
                // The highest rankIndex in the stack wins; for ships ranked 0, 2 and 1, rank 2's
                // data is shown. Every stock needs non-null veterancyData here. An empty stack
                // passes null, which hides the rank.
                shipButtonInfo.initRank(ss.OrderByDescending(x => x.veterancyData.rankIndex).First().veterancyData);
            }
            else
            {
                shipButtonInfo.initRank(null);
            }
        }

        public virtual void Update()
        {
            // Called every frame, so any setButtonInactive call lasts only until the next Update.
            setButtonActive();

            if (isOverDetails || isOverButton)
            {
                activateDetails();
            }
            else
            {
                deactivateDetails();
            }

            if (shipList.operatingMode == ShipList.OperatingMode.Deploy)
            {
                // Fires a deferred single click once more than doublePressTime has passed since
                // the last press, measured with Time.unscaledTime. If the window were 0.3 s, a
                // click at 10.0 would act at the first frame after 10.3, unless a second click
                // came in first.
                if (singleClickPending && Time.unscaledTime - pressTime.GetLastPressTime() > GBInputManager.doublePressTime)
                {
                    DoAction(ShipList.ItemActionTypes.Primary);
                    singleClickPending = false;
                }
            }

            // The stack health bar shows its own ships' average hull, refreshed every frame.
            shipButtonInfo.updateHealth(shipList.GetAverageHull(ss));
        }

        public void setButtonInactive()
        {
            // The isActive guard means the two images are swapped only when the state actually
            // changes.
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

        public void setAvailable()
        {
            button.interactable = true;
        }

        public void setDeploying()
        {
            button.interactable = false;
        }

        public void DoAction(ShipList.ItemActionTypes at)
        {
            if(actions.ContainsKey(at))
            {
                // The action gets a copy of ss, so later changes to either list do not affect the
                // other.
                actions[at].Invoke(new List<ShipStock>(ss));
            }
        }

        /// <summary>
        /// Set by a Deploy-mode single click and cleared either by Update after it runs the action
        /// or by a double press.
        /// </summary>
        private bool singleClickPending = false;

        public virtual void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left)
            {
                if (button.interactable && isActive)
                {
                    
                    pressTime.recordPress();

                    if (pressTime.doublePress())
                    {
                        //If double pressed, toggle active and do not do any other action
                        ToggleExpand();
                        // Clearing the pending flag stops the first click of a double press from
                        // also running the Primary action later.
                        singleClickPending = false;
                        return;
                    }

                    // Active mode acts at once; deploy mode waits for Update to rule out a double
                    // press.
                    if (shipList.operatingMode == ShipList.OperatingMode.Active)
                    {
                        DoAction(ShipList.ItemActionTypes.Primary);
                    }
                    else
                    {
                        singleClickPending = true;
                    }
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData data)
        {
            isOverButton = true;
            // Hovering shows the expand arrow; leaving hides it again only when the stack is
            // collapsed.
            expandArrowContainer.SetActive(true);

            // Hover is forwarded to shipButtonInfo's details flag as well as kept in this stack's
            // own flag.
            shipButtonInfo.OnDetailsPointerEnter();
        }

        public virtual void OnPointerExit(PointerEventData data)
        {
            isOverButton = false;
            if (!expanded)
            {
                expandArrowContainer.SetActive(false);
            }

            shipButtonInfo.OnDetailsPointerExit();
        }

        //Show the details tooltip
        public void activateDetails()
        {
            // Uses the same right-edge clamp as the single button, based on this stack's x and
            // shipButtonInfo's panel and folder.
            if (!shipButtonInfo.detailsPanel.activeSelf)
            {
                shipButtonInfo.detailsPanel.SetActive(true);
                float xpos = transform.position.x;
                float xExtent = xpos + ((RectTransform)shipButtonInfo.detailsPanel.transform).rect.width;

                if (xExtent > Screen.width)
                {
                    xpos -= (xExtent - Screen.width);
                }

                shipButtonInfo.detailsPanel.transform.position = new Vector3(xpos, shipButtonInfo.detailsFolder.transform.position.y + 10, 0);
            }
        }

        //Hide the details tooltip
        public void deactivateDetails()
        {
            if (shipButtonInfo.detailsPanel.activeSelf)
            {
                shipButtonInfo.detailsPanel.SetActive(false);
            }
        }

        public void updateHighlightState()
        {
            // Counts the stack's ships whose ops are in the current selection. All of them gives
            // the full highlight, some gives the partial highlight, and none gives neither. For
            // example, 2 of 3 selected shows partial. Stocks with null ops never count as
            // selected.
            if (shipList.operatingMode == ShipList.OperatingMode.Active)
            {
                int selectedShips = 0;
                for (int i = 0; i < ss.Count; i++)
                {
                    if (ss[i].ops != null)
                    {
                        if (ShipSelection.selectedShipOps.Contains(ss[i].ops))
                        {
                            selectedShips++;
                        }
                    }
                }
                if (selectedShips == ss.Count)
                {
                    selectedPartialImage.gameObject.SetActive(false);
                    selectedImage.gameObject.SetActive(true);
                }
                else if (selectedShips > 0)
                {
                    selectedPartialImage.gameObject.SetActive(true);
                    selectedImage.gameObject.SetActive(false);
                }
                else
                {
                    selectedPartialImage.gameObject.SetActive(false);
                    selectedImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // Outside Active mode, both highlights are hidden, and only when they are
                // currently showing.
                if (selectedPartialImage.gameObject.activeSelf)
                {
                    selectedPartialImage.gameObject.SetActive(false);
                }
                if (selectedImage.gameObject.activeSelf)
                {
                    selectedImage.gameObject.SetActive(false);
                }
            }
        }

        internal void setShips(List<ShipStock> value)
        {
            // Adds new stocks while keeping the existing order, and adds a stock listed twice only
            // once. Stocks absent from value are then removed. Example: ss [A, B] and value [B, C]
            // give [A, B, C], then [B, C].
            for(int i = 0; i < value.Count; i++)
            {
                if(!ss.Contains(value[i]))
                {
                    ss.Add(value[i]);
                }
            }

            ss.RemoveAll(x => !value.Contains(x));

            shipCountAmount.text = ss.Count.ToString();

            UpdateRankIcon();
        }

        public GameObject getGameObject()
        {
            return this.gameObject;
        }
    }
}
