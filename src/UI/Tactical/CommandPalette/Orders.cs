/*
 * Drives the tactical orders panel: each child CommandPaletteButton is registered by GameObject
 * name and, based on its inputType, given a click action and a localized tooltip. Click handlers
 * either change the mouse pointer mode for targeted orders or issue orders straight to the ship
 * selection, and most then refresh the panel. updateStates rebuilds the look from scratch: every
 * button off and visible, buttons the selection cannot use hidden, the button for the current
 * pointer mode lit, then the hold fire, max range and stance toggles set. It runs on enable, after
 * most button actions, and on every CommandPaletteUpdate event. A separate list shows the star
 * systems linked to the tactical system and records the chosen one.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core;
using JALNERO.Core.GBInput;
using System.Linq;
using System;
using JALNERO.Core.Tactical;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Events.Args;
using static JALNERO.Core.Tactical.TacticalAI.Orders;
using JALNERO.Core.Starmap;
using JALNERO.UI.Widgets.Dropdown;
using UnityEngine.Localization;

namespace JALNERO.UI.Tactical.CommandPalette
{
    class Orders : MonoBehaviour
    {
        public GameObject destinationList;

        /// <summary>
        /// Template cloned once per linked star system by updateDestinationList.
        /// </summary>
        public GameObject destinationTemplate;
        /// <summary>
        /// Holds the clones created for the current list; they are destroyed on the next rebuild.
        /// </summary>
        public List<GameObject> destinationListItems = new List<GameObject>();

        /// <summary>
        /// Keyed by child GameObject name, not by inputType. updateStates and the toggles index it
        /// by names such as Attack, MoveBackwards and HoldFireToggle, which must exist among the
        /// children or the indexer throws.
        /// </summary>
        public Dictionary<string, CommandPaletteButton> buttons = new Dictionary<string, CommandPaletteButton>();

        /// <summary>
        /// Looked up in Awake and used to enable the direction modifier input in backwards move
        /// mode.
        /// </summary>
        MapController mapController;

        /// <summary>
        /// Reassigned from the supervisor on every updateStates, so it tracks the current match.
        /// </summary>
        public Match match;

        /// <summary>
        /// Tooltip text for each order, resolved once when the buttons are first registered.
        /// </summary>
        public LocalizedString attackOrderLabel;
        public LocalizedString attackTurretsOrderLabel;
        public LocalizedString moveOrderLabel;
        public LocalizedString moveBackwardsOrderLabel;        
        public LocalizedString retreatOrderLabel;
        public LocalizedString guardOrderLabel;
        public LocalizedString captureOrderLabel;
        public LocalizedString repairOrderLabel;
        public LocalizedString stopOrderLabel;
        public LocalizedString holdFireOrderLabel;
        public LocalizedString maxRangeOrderLabel;        
        public LocalizedString mineNearestAsteroidOrderLabel;
        public LocalizedString detonateOrderLabel;

        /// <summary>
        /// Static, so the last chosen destination is shared by all instances and outlives this one.
        /// </summary>
        public static StarSystem selectedDestination;

        private void Awake()
        {
            mapController = FindFirstObjectByType<MapController>();
        }

        /// <summary>
        /// Awake has already run at this point, so mapController is available if this first refresh
        /// reaches the MoveBackwards branch.
        /// </summary>
        void OnEnable()
        {
            findButtons();
            updateStates(null, null);
        }

        public void findButtons()
        {
            // Registration happens only while the dictionary is empty. GetComponentsInChildren
            // with no argument skips inactive children, and a repeated child name makes Add throw.
            if (buttons.Count == 0)
            {
                CommandPaletteButton[] btns = gameObject.GetComponentsInChildren<CommandPaletteButton>();
                for (int i = 0; i < btns.Length; i++)
                {
                    buttons.Add(btns[i].name, btns[i]);
                    buttons[btns[i].name].init();

                    // Add button actions and tooltips
                    switch (btns[i].inputType)
                    {
                        // A button whose inputType matches no case stays registered but gets no
                        // action or tooltip here.
                        case "OrderAttack":
                            btns[i].getConfigurableButton().setPrimaryAction(attackButton);
                            btns[i].getConfigurableButton().setTooltip(attackOrderLabel.GetLocalizedString());
                            break;
                        case "OrderAttackTurrets":
                            btns[i].getConfigurableButton().setPrimaryAction(attackTurretsButton);
                            btns[i].getConfigurableButton().setTooltip(attackTurretsOrderLabel.GetLocalizedString());
                            break;
                        case "OrderMove":
                            btns[i].getConfigurableButton().setPrimaryAction(moveButton);
                            btns[i].getConfigurableButton().setTooltip(moveOrderLabel.GetLocalizedString());
                            break;
                        case "OrderMoveBackwards":
                            // Both move buttons share moveButton. This one passes
                            // MoveActions.ToPositionBackwards as data so the handler picks the
                            // backwards submode.
                            btns[i].getConfigurableButton().setPrimaryAction(moveButton, MoveActions.ToPositionBackwards);
                            btns[i].getConfigurableButton().setTooltip(moveBackwardsOrderLabel.GetLocalizedString());
                            break;
                        case "OrderRetreat":
                            btns[i].getConfigurableButton().setPrimaryAction(jumpButton);
                            btns[i].getConfigurableButton().setTooltip(retreatOrderLabel.GetLocalizedString());
                            break;
                        case "OrderGuard":
                            btns[i].getConfigurableButton().setPrimaryAction(guardButton);
                            btns[i].getConfigurableButton().setTooltip(guardOrderLabel.GetLocalizedString());
                            break;
                        case "OrderCapture":
                            btns[i].getConfigurableButton().setPrimaryAction(captureButton);
                            btns[i].getConfigurableButton().setTooltip(captureOrderLabel.GetLocalizedString());
                            break;
                        case "OrderRepair":
                            btns[i].getConfigurableButton().setPrimaryAction(repairButton);
                            btns[i].getConfigurableButton().setTooltip(repairOrderLabel.GetLocalizedString());
                            break;
                        case "OrderStop":
                            btns[i].getConfigurableButton().setPrimaryAction(stopButton);
                            btns[i].getConfigurableButton().setTooltip(stopOrderLabel.GetLocalizedString());
                            break;
                        case "OrderHoldFire":
                            btns[i].getConfigurableButton().setPrimaryAction(holdFireButton);
                            btns[i].getConfigurableButton().setTooltip(holdFireOrderLabel.GetLocalizedString());
                            break;
                        case "OrderMaxRange":
                            btns[i].getConfigurableButton().setPrimaryAction(maxRangeButton);
                            btns[i].getConfigurableButton().setTooltip(maxRangeOrderLabel.GetLocalizedString());
                            break;
                        case "OrderMineNearest":
                            btns[i].getConfigurableButton().setPrimaryAction(mineNearestButton);
                            btns[i].getConfigurableButton().setTooltip(mineNearestAsteroidOrderLabel.GetLocalizedString());
                            break;
                        case "OrderDetonate":
                            btns[i].getConfigurableButton().setPrimaryAction(detonateButton);
                            btns[i].getConfigurableButton().setTooltip(detonateOrderLabel.GetLocalizedString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The subscription is added in Start but removed only in OnDestroy, so the panel keeps
        /// refreshing on CommandPaletteUpdate even while disabled.
        /// </summary>
        void Start()
        {
            Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate += updateStates;
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate -= updateStates;
        }

        //---------------BUTTON HANDLERS
        public void attackButton(System.Object data)
        {
            // Targeted orders only change the pointer mode. The refresh that follows lights
            // whichever button matches the resulting mode.
            MousePointer.toggleHoldMode(MouseModes.Attack);
            updateStates(null, null);
        }

        public void guardButton(System.Object data)
        {
            MousePointer.toggleHoldMode(MouseModes.Guard);
            updateStates(null, null);
        }

        public void captureButton(System.Object data)
        {
            MousePointer.toggleHoldMode(MouseModes.Capture);
            updateStates(null, null);
        }

        /// <summary>
        /// Enters move mode or removes move mode.
        /// </summary>
        /// <param name="data"></param>
        public void moveButton(System.Object data)
        {
            // Any move submode counts as move mode, so pressing either move button while moving
            // returns the pointer to Ready. For example, pressing Move during MoveBackwards
            // cancels the move instead of switching submode.
            if (MousePointer.GetMode() == MouseModes.Move)
                MousePointer.SetMode(MouseModes.Ready);
            else
            {
                // Backwards data takes priority. Otherwise the submode is MoveAttack when the
                // selection is attacking and plain Move when it is not.
                if (data is MoveActions && ((MoveActions)data == MoveActions.ToPositionBackwards))
                    MousePointer.SetMode(MouseModes.Move, MouseSubModes.MoveBackwards);
                else if (Core.ShipSelection.IsAttacking())
                    MousePointer.SetMode(MouseModes.Move, MouseSubModes.MoveAttack);
                else
                    MousePointer.SetMode(MouseModes.Move, MouseSubModes.Move);
            }

            updateStates(null, null);
        }

        public void attackTurretsButton(System.Object data)
        {
            MousePointer.toggleHoldMode(MouseModes.AttackTurrets);
            updateStates(null, null);
        }

        /// <summary>
        /// Stop is issued directly and then refreshes the panel, while retreat, mine and detonate
        /// below issue their orders without a refresh.
        /// </summary>
        public void stopButton(System.Object data)
        {
            JALNERO.Core.ShipSelection.giveStopOrders();
            updateStates(null, null);
        }

        public void jumpButton(System.Object data)
        {
            // The SelectAdd input decides the queue method: Add while it is held and New
            // otherwise. mineNearestButton uses the same rule.
            JALNERO.Core.ShipSelection.giveRetreatOrders(GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
        }

        public void mineNearestButton(System.Object data)
        {
            JALNERO.Core.ShipSelection.giveMineNearestOrders(GBInputManager.get("SelectAdd") ? QueueMethod.Add : QueueMethod.New);
        }

        public void detonateButton(System.Object data)
        {
            JALNERO.Core.ShipSelection.detonate();
        }

        public void repairButton(System.Object data)
        {
            MousePointer.toggleHoldMode(MouseModes.Repair);
            updateStates(null, null);
        }

        /// <summary>
        /// A lit HoldFireToggle means hold fire is in effect, so pressing it while lit restores
        /// FireAtWill. In the half state the selected overlay is off, so a press sets HoldFire for
        /// the whole selection.
        /// </summary>
        public void holdFireButton(System.Object data)
        {
            if (buttons["HoldFireToggle"].getConfigurableButton().selectedOverlay.activeSelf == true)
                JALNERO.Core.ShipSelection.setWeaponBehaviour(WeaponBehaviours.FireAtWill);
            else
                JALNERO.Core.ShipSelection.setWeaponBehaviour(WeaponBehaviours.HoldFire);

            // Only this toggle is refreshed, not the whole panel.
            updateHoldFireState();
        }

        public void maxRangeButton(System.Object data)
        {
            // Same pattern: a lit button means max range, so a press switches to AllWeapons. From
            // off or half, a press switches to MaxRange.
            if (buttons["MaxRangeToggle"].getConfigurableButton().selectedOverlay.activeSelf == true)
                JALNERO.Core.ShipSelection.SetAttackRangeMode(AttackRangeMode.AllWeapons);
            else
                JALNERO.Core.ShipSelection.SetAttackRangeMode(AttackRangeMode.MaxRange);

            updateMaxRangeState();
        }

        public void StanceBalancedButton()
        {
            // The fixed stance buttons set the stance directly and refresh only the stance
            // buttons.
            Core.ShipSelection.SetStance(Stances.Balanced);
            UpdateStanceState();
        }

        public void StanceAggressiveButton()
        {
            Core.ShipSelection.SetStance(Stances.Aggressive);
            UpdateStanceState();
        }

        public void StanceDefensiveButton()
        {
            Core.ShipSelection.SetStance(Stances.Defensive);
            UpdateStanceState();
        }

        public void StanceNextButton()
        {
            // Steps on from the stance that GetLowestStance reports for the selection.
            Core.ShipSelection.SetNextStance(Core.ShipSelection.GetLowestStance());
            UpdateStanceState();
        }

        /// <summary>
        /// Rebuilds the list from scratch with one item per link of the tactical system. Each item
        /// is labelled with the linked system's name and carries that system as data for
        /// destinationSelected.
        /// </summary>
        public void updateDestinationList()
        {
            // Destroy takes effect at the end of the frame, so the old items remain until then,
            // while the list reference is cleared immediately.
            for (int i = 0; i < destinationListItems.Count; i++)
            {
                GameObject.Destroy(destinationListItems[i]);
            }
            destinationListItems.Clear();
            MenuItem.DataDelegate del = destinationSelected;
            for (int i = 0; i < match.state.getTacticalSystem().links.Count; i++)
            {
                // Each item is built from the template, and init receives destinationSelected as
                // its click callback.
                GameObject newDestListItem = UIController.createFromTemplate(destinationTemplate);
                MenuItem newMenuItem = newDestListItem.GetComponent<MenuItem>();
                newMenuItem.label.text = match.state.getTacticalSystem().links[i].name;
                newMenuItem.data = match.state.getTacticalSystem().links[i];
                newMenuItem.init(del);
                destinationListItems.Add(newDestListItem);
            }
        }

        public void destinationSelected(System.Object data)
        {
            // Items built by updateDestinationList carry a StarSystem link as data, so the cast
            // holds for them.
            selectedDestination = (StarSystem)data;
        }

        public void updateStates(System.Object sender, GameEventArgs e)
        {
            // Each step depends on the one before it: refresh the match and buttons, clear every
            // overlay so that only the current mode ends up lit, show every button, then hide what
            // the selection cannot use.
            match = Service<SupervisorService>.GetInstance().match;
            findButtons();
            allOff();
            allVisible();
            hideUnnecessary();

            // At most one pointer-mode button is highlighted; Mine and Focus light nothing.
            switch (MousePointer.GetMode())
            {
                case MouseModes.Attack:
                    buttons["Attack"].turnOn();
                    break;
                case MouseModes.AttackTurrets:
                    buttons["AttackTurrets"].turnOn();
                    break;
                case MouseModes.Move:
                    // MoveAttack shares the Move button, since both submodes come from the plain
                    // move button.
                    if (MousePointer.GetSubmode() == MouseSubModes.Move || (MousePointer.GetSubmode() == MouseSubModes.MoveAttack))
                    {
                        buttons["Move"].turnOn();
                    }
                    else if (MousePointer.GetSubmode() == MouseSubModes.MoveBackwards)
                    {
                        // Backwards mode lights its own button and also turns on the map
                        // controller's MoveOrderDirectionModifier input.
                        mapController.gameInputs.SetInputEnabled("MoveOrderDirectionModifier", true);
                        buttons["MoveBackwards"].turnOn();
                    }
                    break;
                case MouseModes.Guard:
                    buttons["Guard"].turnOn();
                    break;
                case MouseModes.Capture:
                    buttons["Capture"].turnOn();
                    break;
                case MouseModes.Repair:
                    buttons["Repair"].turnOn();
                    break;
                case MouseModes.Mine:
                    break;
                case MouseModes.Focus:
                    break;
            }

            // The toggles run after allOff and set their state independently of the pointer mode.
            updateHoldFireState();
            updateMaxRangeState();
            UpdateStanceState();
        }

        public void updateHoldFireState()
        {
            // Inverted mapping: the button stands for hold fire, so FireAtWill Off lights it, On
            // clears it, and Half shows the half overlay.
            ShipSelection.ButtonStatus state = JALNERO.Core.ShipSelection.getWeaponBehaviourFireAtWill();
            switch (state)
            {
                case ShipSelection.ButtonStatus.Off:
                    buttons["HoldFireToggle"].turnOn();
                    break;
                case ShipSelection.ButtonStatus.Half:
                    buttons["HoldFireToggle"].turnOnHalf();
                    break;
                case ShipSelection.ButtonStatus.On:
                    buttons["HoldFireToggle"].turnOff();
                    break;
            }
        }

        public void updateMaxRangeState()
        {
            // Direct mapping: On lights the button and Off clears it.
            ShipSelection.ButtonStatus state = JALNERO.Core.ShipSelection.GetAttackRangeIsMax();
            switch (state)
            {
                case ShipSelection.ButtonStatus.Off:
                    buttons["MaxRangeToggle"].turnOff();
                    break;
                case ShipSelection.ButtonStatus.Half:
                    buttons["MaxRangeToggle"].turnOnHalf();
                    break;
                case ShipSelection.ButtonStatus.On:
                    buttons["MaxRangeToggle"].turnOn();
                    break;
            }
        }

        public void UpdateStanceState()
        {
            // Each stance button lights when GetActiveStances contains that stance, so more than
            // one can be lit at once.
            List<Stances> activeStances = Core.ShipSelection.GetActiveStances();

            if (activeStances.Contains(Stances.Balanced))
                buttons["BalancedStance"].turnOn();
            else
                buttons["BalancedStance"].turnOff();

            if (activeStances.Contains(Stances.Aggressive))
                buttons["AggressiveStance"].turnOn();
            else
                buttons["AggressiveStance"].turnOff();

            if (activeStances.Contains(Stances.Defensive))
                buttons["DefensiveStance"].turnOn();
            else
                buttons["DefensiveStance"].turnOff();
        }

        public void allOff()
        {
            foreach (CommandPaletteButton btn in buttons.Values)
            {
                btn.turnOff();
            }
        }

        public void allVisible()
        {
            foreach (CommandPaletteButton btn in buttons.Values)
            {
                btn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// This only hides buttons. allVisible must run first to bring back any that an earlier
        /// call hid.
        /// </summary>
        public void hideUnnecessary()
        {
            if (!Core.ShipSelection.canCapture())
            {
                buttons["Capture"].gameObject.SetActive(false);
            }

            if (!Core.ShipSelection.canRepair())
            {
                buttons["Repair"].gameObject.SetActive(false);
            }

            // When the selection cannot attack, all weapon, targeting and stance controls are
            // hidden.
            if (!Core.ShipSelection.canAttack())
            {
                buttons["Attack"].gameObject.SetActive(false);
                buttons["AttackTurrets"].gameObject.SetActive(false);
                buttons["HoldFireToggle"].gameObject.SetActive(false);
                buttons["MaxRangeToggle"].gameObject.SetActive(false);
                buttons["BalancedStance"].gameObject.SetActive(false);
                buttons["AggressiveStance"].gameObject.SetActive(false);
                buttons["DefensiveStance"].gameObject.SetActive(false);
            }

            // MaxRangeToggle is also hidden when the selection can attack but has no mixed weapon
            // ranges.
            if (Core.ShipSelection.canAttack() && !Core.ShipSelection.HasMixedWeaponRanges())
            {
                buttons["MaxRangeToggle"].gameObject.SetActive(false);
            }

            if (!Core.ShipSelection.canMine())
            {
                buttons["MineNearest"].gameObject.SetActive(false);
            }

            if (!Core.ShipSelection.canDetonate())
            {
                buttons["Detonate"].gameObject.SetActive(false);
            }

            if (!Core.ShipSelection.canMove())
            {
                buttons["Move"].gameObject.SetActive(false);
                buttons["Evacuate"].gameObject.SetActive(false);
            }

            // Guard stays available if the selection can either move or attack.
            if (!Core.ShipSelection.canMove() && !Core.ShipSelection.canAttack())
            {
                buttons["Guard"].gameObject.SetActive(false);
            }
        }
    }
}
