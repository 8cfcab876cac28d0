/*
 * Shows one hangar slot of the selected carrier. The slot either displays a live squadron, with
 * one HangarItemUnit per squadron seat, or an empty slot whose build controls belong to
 * HangarItemBuildController. The two init overloads clear the old unit clones and choose the alive
 * or destroyed view. Each frame, Update polls the squadron for construction progress, launch queue
 * membership, repair and docking, and toggles the matching indicators. It switches to the
 * destroyed view once the squadron has no members. Launch, retire, select and cancel all act on
 * the first carrier in carrierManagerController.selectedCarrier, so one must be selected.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Interfaces;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.Core.Tactical;
using JALNERO.Core.GBInput;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class HangarItem : MonoBehaviour, ISelectable
    {
        public GameObject aliveState;
        public GameObject destroyedState;
        public HangarItemBuildController hangarItemBuildController;
        /// <summary>
        /// Index into the carrier's hangar assignment. It is also passed to the build controller
        /// and used in the tutorial tag.
        /// </summary>
        int slotId;
        public GameObject unitsContainer;
        public HangarItemUnit hangarItemUnitTemplate;
        /// <summary>
        /// Clones of hangarItemUnitTemplate, one per squadron seat; rebuilt on each init.
        /// </summary>
        public List<HangarItemUnit> listedUnits;

        public Squadron squadron;
        public CarrierManagerController carrierManagerController;
        public Image dockedIndicator;
        public Image selectedImage;

        public Image fighterImage;
        /// <summary>
        /// Type shown in the slot. It comes from the squadron leader when alive, or from the slot
        /// assignment when empty.
        /// </summary>
        ShipData fighterType;
        public DockedActionsMenu dockedActionsMenu;
        public GameObject progressBarContainer;
        public Image progressBar;
        public GameObject launchIcon;
        public Image repairIcon;

        public TutorialElement tutorialElement;

        /// <summary>
        /// Records which view is shown, so Update switches to the destroyed view only once after
        /// the squadron empties.
        /// </summary>
        bool isAlive = true;

        /// <summary>
        /// Destroying the previous clones keeps repeated init calls from stacking duplicate unit
        /// lights.
        /// </summary>
        private void commonInit(int slotId)
        {
            hangarItemUnitTemplate.gameObject.SetActive(false);
            dockedActionsMenu.gameObject.SetActive(false);
            this.slotId = slotId;
            if (listedUnits == null)
            {
                listedUnits = new List<HangarItemUnit>();
            }
            else
            {
                for (int i = 0; i < listedUnits.Count; i++)
                {
                    Destroy(listedUnits[i].gameObject);
                }
                listedUnits.Clear();
            }
        }

        public int getSlotId()
        {
            return slotId;
        }
        public void init(Squadron squadron, int slotId)
        {
            commonInit(slotId);
            this.squadron = squadron;

            // One unit per seat of squadronSize, even if fewer members exist. With a size of 4 and
            // 2 members, four units are made and two are lit.
            for (int i = 0; i < squadron.leader.getGameData<ShipData>().squadronSize; i++)
            {
                GameObject gameObject = UIController.createFromTemplate(hangarItemUnitTemplate.gameObject, true, true);
                HangarItemUnit newImage = gameObject.GetComponent<HangarItemUnit>();
                newImage.init(squadron, i);
                listedUnits.Add(newImage);
            }

            this.fighterType = squadron.leader.getGameData<ShipData>();
            setAliveState(true);

            // Only live squadrons get a tutorial tag, such as "carrier/squadronButton/2" for slot
            // 2.
            tutorialElement.SetTutorialTag("carrier/squadronButton/" + slotId);
        }

        /// <summary>
        /// Empty-slot init. The squadron is cleared and setAliveState(false) hands the slot to the
        /// build controller.
        /// </summary>
        public void init(ShipData newFighterType, int slotId)
        {
            commonInit(slotId);
            squadron = null;
            fighterType = newFighterType;
            setAliveState(false);
        }

        public void launch()
        {
            carrierManagerController.selectedCarrier[0].ops.hangar.launchSingle(squadron);
        }

        public void retire()
        {
            Hangar hangar = carrierManagerController.selectedCarrier[0].ops.hangar;
            HangarAssignment hangarAssignment = carrierManagerController.selectedCarrier[0].hangarAssignment;
            hangar.retire(squadron);
            // The slot is rebuilt as empty using the type assigned to this slot, so the build
            // button offers that same type again.
            init(hangarAssignment.getSlot(slotId), slotId);
        }

        void setAliveState(bool alive)
        {
            if (alive == true)
            {
                aliveState.SetActive(true);
                destroyedState.SetActive(false);
                if (fighterType != null)
                {
                    fighterImage.sprite = fighterType.renderedSprite;
                }

                isAlive = alive;
            }
            else
            {
                aliveState.SetActive(false);
                destroyedState.SetActive(true);
                // The build controller is re-initialized on every switch to the destroyed view,
                // which refreshes its sprite, cost and button state.
                hangarItemBuildController.init(this, slotId);
                isAlive = alive;
            }
        }

        public ShipData getFighterType()
        {
            return fighterType;
        }

        /// <summary>
        /// Besides storing the type, this refreshes the build button and immediately attempts a
        /// build. Picking a type therefore starts a build when funds suffice and the carrier has a
        /// location.
        /// </summary>
        public void setFighterType(ShipData shipData)
        {
            fighterType = shipData;
            hangarItemBuildController.setUpBuildButton();
            hangarItemBuildController.buildButtonHandler();
        }

        private void Update()
        {
            if (squadron != null)
            {
                // The toggles only fire when the shown state differs from the squadron, so
                // SetActive is not called every frame.
                if (squadron.underConstruction == true && progressBarContainer.activeSelf == false)
                {
                    progressBarContainer.SetActive(true);
                    unitsContainer.SetActive(false);
                }
                else if (squadron.underConstruction == false && progressBarContainer.activeSelf == true)
                {
                    progressBarContainer.SetActive(false);
                    unitsContainer.SetActive(true);
                }

                if (squadron.underConstruction == true)
                {
                    // Progress is one minus the current hull over the full hull. With a size of 4
                    // and a max hull of 100, the total is 400; members holding 100 hull in all
                    // give a fill of 0.75.
                    float totalHull = squadron.leader.getGameData<ShipData>().squadronSize * squadron.leader.getMaxHull();
                    float currentHull = 0f;
                    for (int i = 0; i < squadron.members.Count; i++)
                    {
                        currentHull += squadron.members[i].getHull();
                    }

                    progressBar.fillAmount = 1f - (currentHull / totalHull);
                }

                Hangar hangar = carrierManagerController.selectedCarrier[0].ops.hangar;
                // The launch icon stays visible while the leader sits in the hangar's launch
                // queue.
                if (hangar.hangerLaunchQueue.Contains(squadron.leader) == true && launchIcon.activeSelf == false)
                {
                    launchIcon.SetActive(true);
                }
                else if (hangar.hangerLaunchQueue.Contains(squadron.leader) == false && launchIcon.activeSelf == true)
                {
                    launchIcon.SetActive(false);
                }

                if (squadron.underRepair == true && repairIcon.gameObject.activeSelf == false)
                {
                    repairIcon.gameObject.SetActive(true);
                }
                else if (squadron.underRepair == false && repairIcon.gameObject.activeSelf == true)
                {
                    repairIcon.gameObject.SetActive(false);
                }
            }

            // Re-running init each frame refreshes every seat's hull light. After the empty-slot
            // init the list is empty, so this loop does nothing then.
            for (int i = 0; i < listedUnits.Count; i++)
            {
                listedUnits[i].init(squadron, i);
            }

            // A missing squadron, or one whose members are all gone, turns the slot into an empty
            // build slot once.
            if (squadron == null || squadron.members.Count == 0)
            {
                if (isAlive == true)
                {
                    setAliveState(false);
                }
            }
            else
            {
                if (squadron.isDocked() == true)
                {
                    if (dockedIndicator.gameObject.activeSelf == false)
                    {
                        dockedIndicator.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (dockedIndicator.gameObject.activeSelf == true)
                    {
                        dockedIndicator.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a squadron; empty slots have none.
        /// </summary>
        public bool isDocked()
        {
            return squadron.isDocked();
        }

        public void updateHighlightState()
        {
            bool selected;

            // Highlighted only when the squadron is launched and its leader's game object is in
            // the current ship selection.
            if (squadron != null && squadron.isLaunched() == true && ShipSelection.selectedShips.Contains(squadron.leader.createdGameObject) == true)
            {
                selected = true;
            }
            else
            {
                selected = false;
            }

            if (selected == true)
            {
                selectedImage.gameObject.SetActive(true);
            }
            else
            {
                selectedImage.gameObject.SetActive(false);
            }
        }

        public void squadronSelectButtonHandler()
        {
            // A launched squadron is added to the selection, with the "SelectAdd" input deciding
            // the mode. A docked, finished squadron that is not queued opens the docked actions
            // menu. Any other state does nothing.
            if (squadron.isLaunched() == true)
            {
                ShipSelection.selected(new List<GameObject> { squadron.leader.createdGameObject }, GBInputManager.get("SelectAdd"));
            }
            else if (squadron.isDocked() == true && squadron.underConstruction == false && carrierManagerController.selectedCarrier[0].ops.hangar.hangerLaunchQueue.Contains(squadron.leader) == false)
            {
                dockedActionsMenu.gameObject.SetActive(true);
            }
        }

        public void squadronCancelButtonHandler()
        {
            // Right click only cancels a docked squadron still under construction; the build
            // controller refunds it and retires it.
            if (squadron.isDocked() == true && squadron.underConstruction == true)
            {
                hangarItemBuildController.cancelBuildHandler();
            }
        }
    }
}
