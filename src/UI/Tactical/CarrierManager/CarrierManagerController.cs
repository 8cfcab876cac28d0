/*
 * Drives the tactical carrier panel. It tracks which player carriers are shown and switches
 * between three layouts: a no-carrier state, a single-carrier view of hangar slots, and a
 * multi-carrier view of launched squadrons stacked by ship type. Supervisor events and the
 * per-frame Update keep selectedCarrier current, and init rebuilds the widgets from it. In the
 * single view, checkList runs every frame and fills empty slots with docked squadrons. In the
 * multi view, checkMultiList groups launched squadron leaders by ShipData. The buttons launch,
 * dock or select squadrons of every selected carrier.
 */
using JALNERO.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.GBInput;
using JALNERO.Core.Tactical.UI.CarrierManager;
using JALNERO.Core.Events.Args;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class CarrierManagerController : MonoBehaviour
    {
        public GameObject singleCarrierControls;
        public GameObject multiCarrierControls;
        public CarrierItem multiCarrierItemTemplate;
        public GameObject buttons;
        public Button selectAllButton;
        public GameObject noCarriersLabel;
        public Image carrierImage;
        public Image carrierRankImage;
        public HangarItem templateHangarItem;
        public HangarItemLaunchedStack templateHangarItemLaunchedStack;
        /// <summary>
        /// The carriers currently shown: zero gives the empty state, one gives the slot view, more
        /// give the stacked view. selectRelevantCarrier replaces the whole list; other methods edit
        /// it in place.
        /// </summary>
        public List<ShipStock> selectedCarrier = new List<ShipStock>();
        public MapController mapController;
        public Text carrierContent;

        /// <summary>
        /// Maps each carrier in the multi view to its icon item. showMultipleSelectedCarriers keeps
        /// this in step with the carriers passed to it.
        /// </summary>
        private Dictionary<ShipStock, CarrierItem> carrierItems = new Dictionary<ShipStock, CarrierItem>();
        /// <summary>
        /// One entry per hangar slot of the single shown carrier, in slot order, so an entry's
        /// index equals the slot id it was created with.
        /// </summary>
        public List<HangarItem> listedHangarItems = new List<HangarItem>();
        /// <summary>
        /// One stack per fighter ShipData among the launched squadrons of the carriers in the multi
        /// view.
        /// </summary>
        public Dictionary<ShipData, HangarItemLaunchedStack> listedHangerStackItems = new Dictionary<ShipData, HangarItemLaunchedStack>();

        public Dictionary<ShipStock, List<StoredListStateItem>> storedListLayouts = new Dictionary<ShipStock, List<StoredListStateItem>>();

        /// <summary>
        /// Scratch lists reused across calls; each is cleared before it is filled.
        /// </summary>
        private List<ShipStock> carrierItemsToRemoveFromList = new List<ShipStock>();
        private List<ShipStock> carriersToRemoveFromSelection = new List<ShipStock>();

        private void Start()
        {
            // Both handlers hang off SelectionChange and run in subscription order, so the
            // carriers are chosen before highlights and the select-all button are refreshed.
            Service<SupervisorService>.GetInstance().events.SelectionChange += selectRelevantCarrier;
            Service<SupervisorService>.GetInstance().events.SelectionChange += updateSelectedStates;

            // Arrivals, departures and destruction share one handler because each only re-checks
            // which carriers are shown.
            Service<SupervisorService>.GetInstance().events.NewShip += handleNewShip;
            Service<SupervisorService>.GetInstance().events.ShipLeave += handleNewShip;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed += handleNewShip;
            Service<SupervisorService>.GetInstance().events.RankChange += updateRank;

            // iconClick needs this scene MapController to move the camera.
            mapController = GameObject.FindObjectOfType<MapController>();

            // The template stays hidden so only its clones appear in the panel.
            multiCarrierItemTemplate.gameObject.SetActive(false);
            // Null arguments skip the missile check and pick an initial carrier at startup.
            this.handleNewShip(null, null);
        }

        private void handleNewShip(object sender, GameEventArgsOps e)
        {
            // Events about missiles cannot change the carrier list, so they are ignored.
            if (e != null && e.source.databaseShip.shipStock.getGameData<ShipData>().weightClass == WeightClass.Missile)
            {
                return;
            }

            // Remove carriers with null game objects
            selectedCarrier.RemoveAll(x => x.createdGameObject == null);
            // When nothing is left, the first available carrier is shown. init runs even if none
            // exists, and then shows noCarriersLabel.
            if (selectedCarrier.Count == 0)
            {
                List<ShipStock> carrierList = getCarrierList();
                if (carrierList.Count > 0)
                {
                    selectedCarrier.Add(carrierList[0]);
                }

                this.init(selectedCarrier);
            }

            // With several carriers, the launched stacks are refreshed from current hangar state
            // without rebuilding the whole view.
            if(selectedCarrier.Count > 1)
            {
                checkMultiList(selectedCarrier);
            }
        }

        /// <summary>
        /// Diffs the requested carriers against carrierItems. It destroys items whose carrier is no
        /// longer requested, creates items for new carriers, and keeps existing items unchanged.
        /// </summary>
        private void showMultipleSelectedCarriers(List<ShipStock> carriersToShow)
        {
            //Create and destroy the prefabs as required.
            this.carrierItemsToRemoveFromList.Clear();
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (KeyValuePair<ShipStock, CarrierItem> item in this.carrierItems)
            {
                if (!carriersToShow.Contains(item.Value.carrier))
                {
                    this.carrierItemsToRemoveFromList.Add(item.Key);
                }
            }

            for (int i = 0; i < this.carrierItemsToRemoveFromList.Count; i++)
            {
                Destroy(this.carrierItems[this.carrierItemsToRemoveFromList[i]].gameObject);
                this.carrierItems.Remove(this.carrierItemsToRemoveFromList[i]);
            }

            CarrierItem newItem;
            for (int i = 0; i < carriersToShow.Count; i++)
            {
                //Create a new item if it doesn't already exist
                if (!this.carrierItems.ContainsKey(carriersToShow[i]))
                {
                    newItem = UIController.createFromTemplate<CarrierItem>(this.multiCarrierItemTemplate.gameObject, true, true);

                    //Set its contents
                    newItem.carrier = carriersToShow[i];
                    // The icon sprite is set only when the item is created; reused items keep
                    // theirs.
                    newItem.carrierImage.sprite = carriersToShow[i].getGameData<ShipData>().renderedSprite;

                    this.carrierItems.Add(carriersToShow[i], newItem);
                }
            }
        }

        /// <summary>
        /// Reduces the current ship selection to carriers that also appear in getCarrierList. For
        /// example, selecting two carriers and a fighter yields two entries and the multi view.
        /// Selecting only fighters yields none, and the current display is left alone.
        /// </summary>
        private void selectRelevantCarrier(object sender, GameEventArgs e)
        {
            List<ShipStock> lCarrierList = getCarrierList();
            List<ShipStock> lSelectedCarriers = new List<ShipStock>();

            // Create a list of all valid carriers
            for (int i = 0; i < ShipSelection.selectedShipOps.Count; i++)
            {
                // List membership excludes carriers that can no longer take new orders, even if
                // they have hangar space.
                if (ShipSelection.selectedShipOps[i].databaseShip.shipData.hangerCapacity > 0 &&
                     lCarrierList.Contains(ShipSelection.selectedShipOps[i].databaseShip.shipStock))
                {
                    lSelectedCarriers.Add(ShipSelection.selectedShipOps[i].databaseShip.shipStock);
                }
            }

            // If there's only one carrier selected, and it's the one currently selected, keep it
            if (lSelectedCarriers.Count == 1 &&
                this.selectedCarrier.Count == 1 &&
                lSelectedCarriers[0] == this.selectedCarrier[0]
                )
            {
                return;
            }

            // Otherwise, only change the displayed carrier if carriers are selected
            if (
                lSelectedCarriers.Count > 0)
            {
                // The new list replaces the old reference; later in-place edits act on this list.
                this.selectedCarrier = lSelectedCarriers;
                this.init(this.selectedCarrier);
            }
        }

        /// <summary>
        /// Removes every handler added in Start, so supervisor events stop calling into a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.SelectionChange -= selectRelevantCarrier;
            Service<SupervisorService>.GetInstance().events.SelectionChange -= updateSelectedStates;
            Service<SupervisorService>.GetInstance().events.NewShip -= handleNewShip;
            Service<SupervisorService>.GetInstance().events.ShipLeave -= handleNewShip;
            Service<SupervisorService>.GetInstance().events.ShipDestroyed -= handleNewShip;
            Service<SupervisorService>.GetInstance().events.RankChange -= updateRank;
        }

        /// <summary>
        /// Returns a new list, in activePlayerShips order, of player ships with hangar capacity
        /// above zero whose allowNewOrders is set. prevClick and nextClick cycle in this order, and
        /// the list is empty when no such ship exists.
        /// </summary>
        public List<ShipStock> getCarrierList()
        {
            IList<ShipStock> playerShips = ShipStock.getStock(Service<BattleReportService>.GetInstance().location.activePlayerShips);
            List<ShipStock> carriers = new List<ShipStock>();
            for (int i = 0; i < playerShips.Count; i++)
            {
                // if is a carrier (has any hangar space)
                // and it hasn't been ordered to jump yet
                if (playerShips[i].getGameData<ShipData>().hangerCapacity > 0 &&
                    playerShips[i].allowNewOrders)
                {
                    carriers.Add(playerShips[i]);
                }
            }

            return carriers;
        }

        /// <summary>
        /// Each frame, drops selected carriers that are Destroyed or in Hyperspace, then falls back
        /// as handleNewShip does. In the single view it also keeps the hangar slots and the status
        /// text current.
        /// </summary>
        public void Update()
        {
            // Matches are gathered first and removed in one RemoveAll, so the list is not modified
            // while it is indexed.
            this.carriersToRemoveFromSelection.Clear();
            for (int i = 0; i < this.selectedCarrier.Count; i++)
            {
                if (this.selectedCarrier[i].getStatus() == StockItemStatus.Destroyed ||
                    this.selectedCarrier[i].getStatus() == StockItemStatus.Hyperspace)
                {
                    this.carriersToRemoveFromSelection.Add(this.selectedCarrier[i]);
                }
            }

            if (this.carriersToRemoveFromSelection.Count > 0)
            {
                this.selectedCarrier.RemoveAll(x => this.carriersToRemoveFromSelection.Contains(x));
                if (this.selectedCarrier.Count == 0)
                {
                    List<ShipStock> carrierList = getCarrierList();
                    if (carrierList.Count > 0)
                    {
                        this.selectedCarrier.Add(carrierList[0]);
                    }
                }

                // init runs only when something was removed, so an unchanged selection is not
                // rebuilt every frame.
                this.init(this.selectedCarrier);
            }

            // Runs every frame in the single view, so squadrons that dock appear in their slots
            // without an event.
            if (this.selectedCarrier.Count == 1)
            {
                this.checkList(this.selectedCarrier[0]);

                // The text is built only while carrierContent is active. Each line is the first
                // four characters of a hangar group's refName, its status, and the first four
                // characters of its squadron leader's refName. Substring(0, 4) needs names of at
                // least four characters.
                if(this.carrierContent.gameObject.activeSelf)
                {
                    string lCarrierStuff = "";
                    for (int i = 0; i < this.selectedCarrier[0].ops.hangar.hangarGroupAll.Count; i ++)
                    {
                        lCarrierStuff += this.selectedCarrier[0].ops.hangar.hangarGroupAll[i].refName.Substring(0, 4) + " ";
                        lCarrierStuff += this.selectedCarrier[0].ops.hangar.hangarGroupAll[i].getStatus() + " " + this.selectedCarrier[0].ops.hangar.hangarGroupAll[i].squadron.leader.refName.Substring(0, 4) + "\n";
                    }

                    this.carrierContent.text = lCarrierStuff;
                }
            }
        }

        /// <summary>
        /// Hides both templates on each enable so only clones are visible.
        /// </summary>
        private void OnEnable()
        {
            this.templateHangarItem.gameObject.SetActive(false);
            this.templateHangarItemLaunchedStack.gameObject.SetActive(false);
        }

        /// <summary>
        /// Steps back one carrier in getCarrierList order, wrapping around. With [A, B, C], B goes
        /// to A and A goes to C. Only the first entry is replaced, so other carriers in a multi
        /// selection stay.
        /// </summary>
        public void prevClick()
        {
            List<ShipStock> carrierList = getCarrierList();
            // With no listed carrier (e.g. the shown one can no longer take orders) there is
            // nothing to cycle to.
            if (carrierList.Count == 0)
                return;
            // With nothing selected, cycling backwards starts from the last carrier.
            if (this.selectedCarrier.Count == 0)
            {
                this.selectedCarrier.Add(carrierList[carrierList.Count - 1]);
            }
            else
            {
                int idx = carrierList.IndexOf((this.selectedCarrier[0]));
                // Wraps to the last carrier. An idx of -1 (not in the list) also moves to the
                // last carrier.
                if (idx > 0)
                    this.selectedCarrier[0] = carrierList[idx - 1];
                else
                    this.selectedCarrier[0] = carrierList[carrierList.Count-1];
            }

            this.init(this.selectedCarrier);
        }

        /// <summary>
        /// Steps forward one carrier, wrapping: with [A, B, C], C goes to A. A carrier missing from
        /// the list gives idx -1, which moves to index 0, the first carrier.
        /// </summary>
        public void nextClick()
        {
            List<ShipStock> carrierList = getCarrierList();
            if (carrierList.Count == 0)
                return;
            // With nothing selected, cycling forwards starts from the first carrier.
            if (this.selectedCarrier.Count == 0)
            {
                this.selectedCarrier.Add(carrierList[0]);
            }
            else
            {
                int idx = carrierList.IndexOf((this.selectedCarrier[0]));
                if (idx != carrierList.Count - 1)
                    this.selectedCarrier[0] = carrierList[idx + 1];
                else
                    this.selectedCarrier[0] = carrierList[0];
            }

            this.init(this.selectedCarrier);
        }

        /// <summary>
        /// Focuses the camera on the game objects of all shown carriers; an empty selection passes
        /// an empty list.
        /// </summary>
        public void iconClick()
        {
            this.mapController.cameraScript.setCameraFocus(
                this.selectedCarrier.Select(x=> x.createdGameObject).ToList()
                );
        }

        /// <summary>
        /// Picks one of three layouts by carrier count. Each branch clears the list widgets of the
        /// other layouts so only one kind is ever populated.
        /// </summary>
        public void init(List<ShipStock> carrierStock)
        {
            if (carrierStock.Count == 0)
            {
                this.singleCarrierControls.SetActive(false);
                this.multiCarrierControls.SetActive(false);

                this.buttons.SetActive(false);
                this.carrierImage.gameObject.SetActive(false);
                this.carrierRankImage.gameObject.SetActive(false);

                this.noCarriersLabel.SetActive(true);

                this.initList(null);
                this.initMultiList(null);
                return;
            }

            if (carrierStock.Count == 1)
            {
                this.singleCarrierControls.SetActive(true);
                this.multiCarrierControls.SetActive(false);

                this.buttons.SetActive(true);
                this.carrierImage.gameObject.SetActive(true);
                this.carrierRankImage.gameObject.SetActive(true);
                this.noCarriersLabel.SetActive(false);

                this.carrierImage.sprite = carrierStock[0].getGameData<ShipData>().renderedSprite;
                this.carrierRankImage.sprite = Service<IconService>.GetInstance().getRankIcon(carrierStock[0].veterancyData.rankIndex);

                this.initList(carrierStock[0]);
                // Highlights are refreshed after the slots are built so the new items reflect the
                // current selection.
                this.updateSelectedStates(null, null);
                this.initMultiList(null);

                return;
            }

            // The multi branch does not toggle carrierImage or carrierRankImage; they keep their
            // previous state.
            this.singleCarrierControls.SetActive(false);
            this.multiCarrierControls.SetActive(true);

            this.buttons.SetActive(true);
            this.noCarriersLabel.SetActive(false);

            // Slot items are cleared before the stacks are built for the multi view.
            this.initList(null);
            this.showMultipleSelectedCarriers(carrierStock);
            this.initMultiList(carrierStock);

            return;
        }

        /// <summary>
        /// Always destroys every stack first; null leaves the stack list empty.
        /// </summary>
        public void initMultiList(List<ShipStock> carriers)
        {
            this.purgeMultiList();
            if (carriers != null)
                this.checkMultiList(carriers);
        }

        /// <summary>
        /// Updates the rank icon only when a single carrier is shown and the event concerns that
        /// carrier.
        /// </summary>
        private void updateRank(object sender, GameEventArgsShipStock e)
        {
            if (this.selectedCarrier.Count == 1 &&
                e.source == this.selectedCarrier[0])
            {
                this.carrierRankImage.sprite = Service<IconService>.GetInstance().getRankIcon(this.selectedCarrier[0].veterancyData.rankIndex);
            }
        }

        /// <summary>
        /// Always destroys every slot item first; null leaves the slot list empty.
        /// </summary>
        public void initList(ShipStock carrierStock)
        {
            this.purgeList();
            if (carrierStock != null)
                this.checkList(carrierStock);
        }

        public void purgeList()
        {
            for (int i = 0; i < this.listedHangarItems.Count; i++)
            {
                Destroy(this.listedHangarItems[i].gameObject);
            }

            this.listedHangarItems.Clear();
        }

        public void purgeMultiList()
        {
            foreach (var list in this.listedHangerStackItems)
            {
                Destroy(list.Value.gameObject);
            }

            this.listedHangerStackItems.Clear();
        }

        /// <summary>
        /// Creates one HangarItem per unit of hangar capacity. Slot i takes its fighter type from
        /// hangarAssignment.getSlot(i), and each new item has no squadron yet.
        /// </summary>
        public void createBlankList(ShipStock carrierStock)
        {
            HangarAssignment hangarAssignment = carrierStock.hangarAssignment;
            for (int i = 0; i < carrierStock.getGameData<ShipData>().hangerCapacity; i++)
            {
                this.addToList(hangarAssignment.getSlot(i), i);
            }
        }

        /// <summary>
        /// Rebuilds blank slots when the item count differs from the carrier's capacity, as on
        /// first build or after removeFromList. It then gathers the squadrons already listed and
        /// places every docked leader's squadron that is not yet listed.
        /// </summary>
        public void checkList(ShipStock carrierStock)
        {
            //If we don't have the correct amount of displayed squadrons for this carrier, restart
            if (this.listedHangarItems.Count != carrierStock.getGameData<ShipData>().hangerCapacity)
            {
                // With no items there is nothing to destroy before building.
                if (this.listedHangarItems.Count > 0)
                {
                    this.purgeList();
                }

                this.createBlankList(carrierStock);
            }

            //Get squads listed
            List<Squadron> lSquadronsListed = new List<Squadron>();
            for (int i = 0; i < this.listedHangarItems.Count; i++)
            {
                if (this.listedHangarItems[i].squadron != null)
                {
                    lSquadronsListed.Add(this.listedHangarItems[i].squadron);
                }
            }

            //Add new squads to carrier
            List<ShipStock> lShipsDocked = carrierStock.createdGameObject.GetComponent<OperationsControl>().hangar.getSquadronLeaders();
            // Squadrons come from the leaders the hangar reports, so each squadron is considered
            // once per leader.
            for (int i = 0; i < lShipsDocked.Count; i++)
            {
                if (lShipsDocked[i].squadron != null && !lSquadronsListed.Contains(lShipsDocked[i].squadron))
                {
                    //Add squad to list
                    this.placeIntoSlot(carrierStock, lShipsDocked[i].squadron);
                    // Marks the squadron as listed so a second leader of the same squadron is not
                    // placed again in this pass.
                    lSquadronsListed.Add(lShipsDocked[i].squadron);
                }
            }
        }

        /// <summary>
        /// Groups the launched squadron leaders of all given carriers by ShipData. It then updates
        /// or creates one stack per type and destroys stacks whose type has no launched squadron.
        /// Example: 2 launched X squadrons and 1 Y squadron give stacks X(2) and Y(1); once Y has
        /// none launched, its stack is destroyed on the next call.
        /// </summary>
        public void checkMultiList(List<ShipStock> carrierStock)
        {
            //Dictionary <ship type key, squads of that type>
            Dictionary<ShipData, List<Squadron>> lSquadronsLaunched = new Dictionary<ShipData, List<Squadron>>();
            // Each launched leader contributes its squadron to the list for its own type.
            List<ShipStock> lSqLaunched = carrierStock.SelectMany(x => x.ops.hangar.getLaunchedSquadronLeaders()).ToList();
            for (int i = 0; i < lSqLaunched.Count; i++)
            {
                ShipData lType = lSqLaunched[i].getGameData<ShipData>();
                if (!lSquadronsLaunched.ContainsKey(lType))
                {
                    lSquadronsLaunched.Add(lType, new List<Squadron>());
                }

                lSquadronsLaunched[lType].Add(lSqLaunched[i].squadron);
            }

            foreach (var sqList in lSquadronsLaunched)
            {
                this.addToMultiList(sqList.Value);
            }

            // Now remove any that don't exist
            List<ShipData> lRemoveStacks = new List<ShipData>();
            // Stale keys are collected first because the Dictionary cannot be modified while it is
            // enumerated.
            foreach (var hanSt in this.listedHangerStackItems)
            {
                if (!lSquadronsLaunched.ContainsKey(hanSt.Key))
                {
                    lRemoveStacks.Add(hanSt.Key);
                }
            }

            for (int i = 0; i < lRemoveStacks.Count; i++)
            {
                Destroy(this.listedHangerStackItems[lRemoveStacks[i]].gameObject);
                this.listedHangerStackItems.Remove(lRemoveStacks[i]);
            }
        }

        /// <summary>
        /// Places a squadron into an empty slot in two passes. First it looks for an empty slot
        /// whose fighter type matches the leader's type. Failing that, it takes the first empty
        /// slot and rewrites that slot's type in hangarAssignment. Example: with slots [X filled, Y
        /// empty, Z empty], a Y squadron goes to slot 1. A W squadron also goes to slot 1, which
        /// becomes W.
        /// </summary>
        public void placeIntoSlot(ShipStock carrierStock, Squadron unlistedSquadron)
        {
            HangarAssignment hangarAssignment = carrierStock.hangarAssignment;
            bool lPlaced = false;
            ShipData lFighterType = unlistedSquadron.leader.getGameData<ShipData>();

            //Get the ship type and try and match it to an existing empty slot
            for (int j = 0; j < this.listedHangarItems.Count; j++)
            {
                // lPlaced stops later matches, so only the first suitable slot is used even though
                // the loop continues.
                if (!lPlaced && this.listedHangarItems[j].squadron == null && this.listedHangarItems[j].getFighterType() == lFighterType)
                {
                    this.listedHangarItems[j].init(unlistedSquadron, j);
                    lPlaced = true;
                }
            }

            if (!lPlaced)
            {
                //Couldn't match a taken slot to the senior ship's type. Just put it into the first slot available.
                for (int j = 0; j < this.listedHangarItems.Count; j++)
                {
                    if (!lPlaced && this.listedHangarItems[j].squadron == null)
                    {
                        this.listedHangarItems[j].init(unlistedSquadron, j);

                        //Change the underlying hangar assignment
                        hangarAssignment.setSlot(j, lFighterType);

                        lPlaced = true;
                    }
                }
            }

            // With no empty slot the squadron stays unlisted, so the next checkList tries it again
            // and logs again.
            if (!lPlaced)
            {
                Debug.LogError("Could not find a suitable hangar slot for squadron - no empty slots available.");
            }
        }

        /// <summary>
        /// Clones the slot template, initialises it with its type and slot id, and appends it.
        /// Through createBlankList, the slot id equals the item's index.
        /// </summary>
        public HangarItem addToList(ShipData fighterType, int slotId)
        {
            //Create a list entry from the prefab and init
            HangarItem hangarItem = UIController.createFromTemplate<HangarItem>(this.templateHangarItem.gameObject, true, true);
            hangarItem.init(fighterType, slotId);
            this.listedHangarItems.Add(hangarItem);

            return hangarItem;
        }

        /// <summary>
        /// Needs a non-empty list, because the type is read from the first squadron's leader.
        /// checkMultiList only passes lists holding at least one entry. An existing stack of that
        /// type is re-initialised in place; otherwise a new one is created.
        /// </summary>
        public HangarItemLaunchedStack addToMultiList(List<Squadron> sq)
        {
            ShipData lShipType = sq[0].leader.getGameData<ShipData>();
            if (this.listedHangerStackItems.ContainsKey(lShipType))
            {
                this.listedHangerStackItems[lShipType].init(sq);
                return this.listedHangerStackItems[lShipType];
            }

            HangarItemLaunchedStack hangarItem = UIController.createFromTemplate<HangarItemLaunchedStack>(this.templateHangarItemLaunchedStack.gameObject, true, true);
            hangarItem.init(sq);
            // A new stack is keyed by the type the stack itself reports.
            this.listedHangerStackItems.Add(hangarItem.getFighterType(), hangarItem);
            return hangarItem;
        }

        /// <summary>
        /// Shrinking the list below capacity makes the next checkList purge and rebuild all slots.
        /// </summary>
        public void removeFromList(HangarItem hangarItem)
        {
            this.listedHangarItems.Remove(hangarItem);
            Destroy(hangarItem.gameObject);
        }

        /// <summary>
        /// Orders each selected carrier's hangar to launch. It then raises one order event carrying
        /// the carriers' OperationsControl components and game objects.
        /// </summary>
        public void launchAll()
        {
            List<OperationsControl> lSquadrons = new List<OperationsControl>();
            List<GameObject> lCarriers = new List<GameObject>();
            for (int i = 0; i < this.selectedCarrier.Count; i++)
            {
                this.selectedCarrier[i].createdGameObject.GetComponent<OperationsControl>().hangar.launch();
                lSquadrons.Add(this.selectedCarrier[i].ops);
                lCarriers.Add(this.selectedCarrier[i].createdGameObject);
            }

            Service<SupervisorService>.GetInstance().events.FireGeneralOrderGiven(lSquadrons, lCarriers, JALNERO.Core.Tactical.Ship.AI.Job.Launch, false);
        }

        /// <summary>
        /// For each selected carrier, issues a Dock order targeting that carrier, replacing any
        /// queued orders. Only launched ships that lead their own squadron receive it. One order
        /// event per carrier reports all of its launched ships.
        /// </summary>
        public void dockAll()
        {
            Hangar lHangar;
            for (int i = 0; i < this.selectedCarrier.Count; i++)
            {
                lHangar = this.selectedCarrier[i].createdGameObject.GetComponent<OperationsControl>().hangar;
                Debug.Log("Launched count: " + lHangar.hangarGroupLaunched.Count);
                Orders.giveOrders(lHangar.hangarGroupLaunched.Where(
                    x=> x.databaseShip.shipStock.squadron.leader == x.databaseShip.shipStock).ToList(), 
                    new List<GameObject>() { lHangar.ops.gameObject }, 
                    Job.Dock, Orders.QueueMethod.New, true, false, false);

                Service<SupervisorService>.GetInstance().events.FireGeneralOrderGiven(lHangar.hangarGroupLaunched, new List<GameObject>() { lHangar.ops.gameObject }, Job.Dock, false);
            }
        }

        /// <summary>
        /// Selects every launched ship of all selected carriers, passing the state of the SelectAdd
        /// input binding.
        /// </summary>
        public void selectAll()
        {
            List<OperationsControl> lSquadrons = new List<OperationsControl>(); ;
            Hangar lHangar;
            for (int i = 0; i < this.selectedCarrier.Count; i++)
            {
                lHangar = this.selectedCarrier[i].createdGameObject.GetComponent<OperationsControl>().hangar;
                lSquadrons.AddRange(lHangar.hangarGroupLaunched);
            }

            ShipSelection.selected(lSquadrons, GBInputManager.get("SelectAdd"));
        }

        /// <summary>
        /// Refreshes highlights on every slot and stack, then enables the select-all button only
        /// when some selected carrier has launched ships.
        /// </summary>
        private void updateSelectedStates(object sender, GameEventArgs e)
        {
            for (int i = 0; i < this.listedHangarItems.Count; i++)
            {
                this.listedHangarItems[i].updateHighlightState();
            }

            foreach (var stackedList in this.listedHangerStackItems)
            {
                stackedList.Value.updateHighlightState();
            }

            List<OperationsControl> lSquadrons = new List<OperationsControl>();
            Hangar lHangar;
            for (int i = 0; i < this.selectedCarrier.Count; i++)
            {
                lHangar = this.selectedCarrier[i].createdGameObject.GetComponent<OperationsControl>().hangar;
                lSquadrons.AddRange(lHangar.hangarGroupLaunched);
            }

            this.selectAllButton.interactable = lSquadrons.Count > 0;
        }
    }
}
