/*
 * A ship button for the deployment list. A left click on it asks to add its ship to the deploy
 * queue, and it shows a "limit reached" label once that ship type's deploy cap is hit.
 * updateDeployLimitUI sets the limitReached flag from per-type counts. Update reads that flag
 * every frame together with isOverButton, which the pointer enter and exit handlers keep current.
 * It then decides which of the two labels is visible: the mouse-over label while hovered, the
 * plain label otherwise.
 */
using JALNERO.Core;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Interfaces;
using JALNERO.UI.Tactical.ShipList.Grids;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class ShipButtonDeployable : ShipButton, IPointerClickHandler, ISelectable, IPointerEnterHandler, IPointerExitHandler
    {
        //Extended for deployment exclusives
        public GameObject limitReachedLabel;
        public GameObject limitReachedLabelMouseOver;
        public bool limitReached = false;

        public override void init(ShipStock ss, ShipList parent)
        {
            //Get loadout manager from the supervisor
            loadoutManager = Service<SupervisorService>.GetInstance().match.state.loadoutManager;
            //Execute common init actions
            commonInit(ss);

            // Both labels start hidden, and Update turns them on only after updateDeployLimitUI
            // has set limitReached.
            limitReachedLabel.SetActive(false);
            limitReachedLabelMouseOver.SetActive(false);
        }

        // Update is called once per frame
        public override void Update()
        {
            setButtonActive();
            // While the button is hovered, only the mouse-over label follows limitReached, and the
            // plain label keeps whatever state it had.
            if (isOverButton)
            {
                if (limitReached)
                {
                    // The activeSelf checks mean SetActive runs only when the visible state
                    // actually has to change, not every frame.
                    if (!limitReachedLabelMouseOver.activeSelf)
                    {
                        limitReachedLabelMouseOver.SetActive(true);
                    }
                }
                else
                {
                    if (limitReachedLabelMouseOver.activeSelf)
                    {
                        limitReachedLabelMouseOver.SetActive(false);
                    }
                }
            }
            else
            {
                // When the button is not hovered, the plain label mirrors limitReached and the
                // mouse-over label is forced off.
                if (limitReachedLabel.activeSelf != limitReached)
                {
                    limitReachedLabel.SetActive(limitReached);
                }
                if (limitReachedLabelMouseOver.activeSelf)
                {
                    limitReachedLabelMouseOver.SetActive(false);
                }
            }
        }

        public override void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left)
            {
                // A click counts only when the button is both interactable and active, and the
                // request carries this button's ship stock.
                if (button.interactable && isActive)
                {
                    Service<SupervisorService>.GetInstance().events.FireDeployQueueAddRequest(ss);
                }
            }
        }

        public override void OnPointerEnter(PointerEventData data)
        {
            isOverButton = true;
        }

        public override void OnPointerExit(PointerEventData data)
        {
            isOverButton = false;
        }

        //Used for deployer
        public void updateDeployLimitUI(Dictionary<ShipData, int> typeCounts)
        {
            // A deployLimit of zero or less means the type has no cap, so control falls through
            // and limitReached is cleared.
            if (ss.getGameData<ShipData>().deployLimit > 0)
            {
                // typeCounts must hold an entry for this ship's data whenever a limit is set, or
                // the indexer throws. Example: with a limit of 3, a count of 3 sets the flag and a
                // count of 2 clears it.
                if (typeCounts[ss.getGameData<ShipData>()] >= ss.getGameData<ShipData>().deployLimit)
                {
                    //At limit
                    limitReached = true;
                    return;
                }
            }
            limitReached = false;
        }
    }
}
