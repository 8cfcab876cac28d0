/*
 * Draws the screen-space overlay that follows one ship in the tactical view. It shows the ship's
 * name, rank icon, health and boarding bars, selection-group number, mission markers with an
 * off-screen arrow, and a faction-coloured weight-class icon, plus lines built from world
 * positions for its AI path, travelling pulses and a height indicator. setOps and Start set it up
 * from the ship's OperationsControl. LateUpdate then re-reads the ship's state each frame and
 * calls the helper methods in a fixed order, while supervisor events for processed orders,
 * selection-group changes and faction changes refresh parts of it between frames. When the ship
 * reference becomes null, the overlay tears down itself and its line groups.
 */
using JALNERO.UI.Utility.Line;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.Formations;
using AI = JALNERO.Core.Tactical.Ship.AI;
using JALNERO.UI.Utility;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.UI.Tactical.ShipUI {
    /// <summary>
    /// ops must be assigned before Start runs, because Start reads the ship's data and names the
    /// line groups after it.
    /// </summary>
    public class ShipUI : MonoBehaviour {
        public OperationsControl ops;
        public Dictionary<ITargettablePart, TurretUI> partUIList = new Dictionary<ITargettablePart, TurretUI>();

        public TextMeshProUGUI nameText;
        public Image detailedRankImage;
        public Image detailedHealthBar;
        public Image detailedCaptureBarOuter;
        public Image detailedCaptureBarCapturing;
        public Image detailedCaptureBarDefending;
        public Text detailedCaptureNumberCapturing;
        public Text detailedCaptureNumberDefending;
        public Text detailedGroupNumber;
        public Image simpleHealthBar;
        public Image simpleCaptureBarOuter;
        public Image simpleCaptureBarCapturing;
        public Image simpleCaptureBarDefending;
        public Text simpleGroupNumber;
        public Image tinyHealthBar;
        public Text tinyGroupNumber;
        public Image missionTargetDestroy;
        public Image missionTargetProtect;
        public Image missionTargetCapture;
        public Image missionTargetApproach;
        public Image missionTargetEvacDestination;
        public Image missionTargetArrow;
        public Image itemIcon;
        public GameObject missionLabelContainer;
        public TextMeshProUGUI missionLabel;
        public GameObject detailed;
        public GameObject simple;
        public GameObject tiny;
        public LineGroup aiLines;
        public LineGroup pulseLines;
        public LineGroup verticalLines;
        /// <summary>
        /// Path points from the latest resetOrderUI call, one inner list per path; updatePulse
        /// walks the same lists, so pulses always ride along the lines last drawn.
        /// </summary>
        private List<List<Vector3>> lineVectors;
        public GameObject shipUILine_group;
        private Transform cameraTransform;

        /// <summary>
        /// Cached hull; LateUpdate fetches it again whenever it is still null, so a hull that
        /// appears later is picked up.
        /// </summary>
        public Hull h;

        /// <summary>
        /// Set through setMouse; makes updateSelectedState prefer the detailed panel over the
        /// selection-based ones.
        /// </summary>
        public bool isActiveFromMouse = false;

        /// <summary>
        /// pulseTicker decides when a new pulse starts; pulseStart and pulseEnd bound the current
        /// pulse in Time.time; pulseSize is the half-width of the pulse as a fraction of each
        /// segment.
        /// </summary>
        private Ticker pulseTicker;
        private float pulseDuration;
        private float pulseStart;
        private float pulseEnd;
        private float pulseSize;

        /// <summary>
        /// Seconds after the most recent order over which line length and line colour reach full
        /// value; updateLineScale turns them into lineScale and lineColorScale in the range 0 to 1.
        /// </summary>
        private float lineGrowTime = 0.4f;
        private float lineColorTime = 1.0f;
        private float lineScale;
        private float lineColorScale;

        /// <summary>
        /// Selected ships keep their order lines visible for this many unscaled seconds after the
        /// most recent order.
        /// </summary>
        private float linesStayAfterOrderFor = 2.0f;

        public TacticalSceneService sceneService;

        private RectTransform screenReference;

        private bool missionArrowActive = false;
        private Color missionArrowColor = Color.white;

        /// <summary>
        /// Cleared when no icon sprite was found, which makes setItemSpriteColour leave the icon
        /// alone.
        /// </summary>
        private bool itemSpriteFound = false;

        private void Awake(){
            // All three panels start hidden; updateSelectedState turns on the right one once
            // LateUpdate runs.
            info_detailed(false);
            info_simple(false);
            info_tiny(false);
        }

        private void Start(){
            info_detailed(false);
            info_simple(false);
            info_tiny(false);

            // Each line group is parented under shipUILine_group and projected with the main
            // camera; the ship's name in the folder name tells the groups of different ships
            // apart.
            aiLines = new LineGroup((RectTransform)shipUILine_group.transform, "LineFolder for "+ops.name, GameManager.mainCamera.GetComponent<Camera>());
            pulseLines = new LineGroup((RectTransform)shipUILine_group.transform, "LineFolder (pulses) for "+ops.name, GameManager.mainCamera.GetComponent<Camera>());
            verticalLines = new LineGroup((RectTransform)shipUILine_group.transform, "LineFolder (pie plate) for "+ops.name, GameManager.mainCamera.GetComponent<Camera>());
            // Combined with pulseDuration, a new 0.5 second pulse starts whenever the ticker
            // fires; while no pulse runs, updatePulse draws nothing.
            pulseTicker = new Ticker(2.0f);
            pulseDuration = 0.5f;
            pulseSize = 0.1f;

            // The scene camera is cached once here; updateItemSprite and amInFrontOfCamera measure
            // against this transform.
            sceneService = Service<TacticalSceneService>.GetInstance();
            cameraTransform = sceneService.getCamera().transform;

            //update item icon & colour
            if (ops.databaseShip.shipData.weightClassIconOverride == "") {
                itemIcon.sprite = Service<IconService>.GetInstance().getTacticalWeightClassIcon(ops.databaseShip.shipData.weightClass);
            } else {
                itemIcon.sprite = Service<IconService>.GetInstance().getTacticalWeightClassOverrideIcon(ops.databaseShip.shipData.weightClassIconOverride);
            }
            // The lookup may yield no sprite, so the result is recorded for later colouring.
            itemSpriteFound = itemIcon.sprite != null;

            //veterancy
            cachedVeterancyData = ops.databaseShip.shipStock.veterancyData;

            setItemSpriteColour();

            // Events are hooked only after the icon exists, so a faction change arriving right
            // away can recolour it.
            registerEvents();
        }

        public void OnDisable() {
        }

        public void OnDestroy() {
            // Unhooks the supervisor events so a destroyed overlay no longer receives them.
            deregisterEvents();
        }

        public void init(RectTransform screenReference) {
            this.screenReference = screenReference;
        }

        /// <summary>
        /// Lets deregisterEvents be called both from OnDestroy and from the teardown in LateUpdate
        /// while unhooking only once.
        /// </summary>
        private bool eventsRegistered = false;
        private void registerEvents() {
            Service<SupervisorService>.GetInstance().events.OrderProcessed += resetOrderUI;
            Service<SupervisorService>.GetInstance().events.SelectionGroupChange += setGroupNumber;
            Service<SupervisorService>.GetInstance().events.ShipChangeFaction += updateFaction;
            eventsRegistered = true;
        }

        private void deregisterEvents() {
            if (eventsRegistered) {
                Service<SupervisorService>.GetInstance().events.OrderProcessed -= resetOrderUI;
                Service<SupervisorService>.GetInstance().events.SelectionGroupChange -= setGroupNumber;
                Service<SupervisorService>.GetInstance().events.ShipChangeFaction -= updateFaction;
                eventsRegistered = false;
            }
        }

        /// <summary>
        /// Every faction change is broadcast to all overlays; only the one whose ship changed
        /// recolours.
        /// </summary>
        private void updateFaction(object sender, GameEventArgsChangeFaction e) {
            if (e.ops == ops){
                setItemSpriteColour();
            }
        }

        /// <summary>
        /// Compares the local player's faction with the ship's faction: own ship green, ally cyan,
        /// enemy red, and anything else yellow. These colours carry full alpha, so the icon is
        /// opaque until updateItemSprite next fades it.
        /// </summary>
        private void setItemSpriteColour() {
            if(itemSpriteFound){
                //set sprite colour
                if (Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction == ops.databaseShip.shipStock.getFaction()) {
                    itemIcon.color = Color.green;
                } else {
                    if (Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.hasAlly(ops.databaseShip.shipStock.getFaction().factionId)) {
                        itemIcon.color = Color.cyan;
                    } else {
                        if (Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction.hasEnemy(ops.databaseShip.shipStock.getFaction().factionId)) {
                            itemIcon.color = Color.red;
                        } else {
                            itemIcon.color = Color.yellow;
                        }
                    }
                }
            }
        }

        private float distanceFromCamera;
        private float newIconAlpha;
        /// <summary>
        /// Icon alpha grows with camera distance: 0 up to showAfterDistance, then linear over
        /// fadeSpan. For example, at 1700 units the alpha is (1700 - 800) / 1800 = 0.5, and from
        /// 2600 units on it stays 1. The icon is hidden when the ship is behind the camera, its HUD
        /// sprite is off, or the icon overlay is off.
        /// </summary>
        private void updateItemSprite(){
            if (amInFrontOfCameraFlag && ops.databaseShip.shipStock.showHudSprite && MapController.iconOverlayOn) {
                distanceFromCamera = Vector3.Distance(ops.myTransform.position, cameraTransform.position);
                if (distanceFromCamera - showAfterDistance > 0) {
                    newIconAlpha = Mathf.Min((distanceFromCamera - showAfterDistance) / fadeSpan, 1.0f);
                    // Alpha is only rewritten when it moves by more than 0.05, so small camera
                    // motion does not reassign the colour every frame.
                    if (Mathf.Abs(newIconAlpha - itemIcon.color.a) > 0.05f) {
                        itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, newIconAlpha);
                    }
                } else {
                    if (itemIcon.color.a > 0) {
                        itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, 0);
                    }
                }
            } else {
                if (itemIcon.color.a > 0) {
                    itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, 0);
                }
            }
        }

        /// <summary>
        /// Both scales grow linearly from the most recent order in unscaled time and cap at 1. For
        /// example, 0.2 s after an order, lineScale = 0.2 / 0.4 = 0.5 and lineColorScale = 0.2 /
        /// 1.0 = 0.2.
        /// </summary>
        private void updateLineScale(){
            float scale = (Time.unscaledTime - ShipUIManager.mostRecentOrder) / lineGrowTime;
            if (scale > 1.0f) {
                scale = 1.0f;
            }
            lineScale = scale;

            scale = (Time.unscaledTime - ShipUIManager.mostRecentOrder) / lineColorTime;
            if (scale > 1.0f) {
                scale = 1.0f;
            }
            lineColorScale = scale;
        }

        /// <summary>
        /// In camera-local space, positive z lies ahead of the camera; a negative z puts the ship
        /// behind it.
        /// </summary>
        private bool amInFrontOfCamera() {
            Vector3 shipLocation = this.ops.transform.position;
            Vector3 cameraLocation = cameraTransform.position;
            Vector3 relativeLocation = cameraTransform.InverseTransformPoint(shipLocation);

            if (relativeLocation.z < 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each of the five mission roles, the role's icon is shown while the role is set and
        /// the ship is in front of the camera, and hidden otherwise. Any set role turns the
        /// off-screen arrow on. The arrow colour comes from the last set role in the order destroy,
        /// capture, protect, approach, evac destination, because later roles overwrite it.
        /// </summary>
        private void updateMissionIcons() {

            missionArrowActive = false;

            // destroy
            if (ops.missionInfo.amDestroyTarget) {
                if (!missionTargetDestroy.gameObject.activeSelf && amInFrontOfCameraFlag) {
                    missionTargetDestroy.gameObject.SetActive(true);
                } else {
                    if (missionTargetDestroy.gameObject.activeSelf && !amInFrontOfCameraFlag) {
                        missionTargetDestroy.gameObject.SetActive(false);
                    }
                }
                missionArrowActive = true;
                missionArrowColor = missionTargetDestroy.color;
            } else {
                if (missionTargetDestroy.gameObject.activeSelf) {
                    missionTargetDestroy.gameObject.SetActive(false);
                }
            }

            // capture
            if (ops.missionInfo.amCaptureTarget) {
                if (!missionTargetCapture.gameObject.activeSelf && amInFrontOfCameraFlag) {
                    missionTargetCapture.gameObject.SetActive(true);
                } else {
                    if (missionTargetCapture.gameObject.activeSelf && !amInFrontOfCameraFlag) {
                        missionTargetCapture.gameObject.SetActive(false);
                    }
                }
                missionArrowActive = true;
                missionArrowColor = missionTargetCapture.color;
            } else {
                if (missionTargetCapture.gameObject.activeSelf) {
                    missionTargetCapture.gameObject.SetActive(false);
                }
            }

            // protect
            if (ops.missionInfo.amProtectTarget) {
                if (!missionTargetProtect.gameObject.activeSelf && amInFrontOfCameraFlag) {
                    missionTargetProtect.gameObject.SetActive(true);
                } else {
                    if (missionTargetProtect.gameObject.activeSelf && !amInFrontOfCameraFlag) {
                        missionTargetProtect.gameObject.SetActive(false);
                    }
                }
                missionArrowActive = true;
                missionArrowColor = missionTargetProtect.color;
            } else {
                if (missionTargetProtect.gameObject.activeSelf) {
                    missionTargetProtect.gameObject.SetActive(false);
                }
            }

            // approach
            if (ops.missionInfo.amApproachTarget) {
                if (!missionTargetApproach.gameObject.activeSelf && amInFrontOfCameraFlag) {
                    missionTargetApproach.gameObject.SetActive(true);
                } else {
                    if (missionTargetApproach.gameObject.activeSelf && !amInFrontOfCameraFlag) {
                        missionTargetApproach.gameObject.SetActive(false);
                    }
                }
                missionArrowActive = true;
                missionArrowColor = missionTargetApproach.color;
            } else {
                if (missionTargetApproach.gameObject.activeSelf) {
                    missionTargetApproach.gameObject.SetActive(false);
                }
            }

            // evac destination
            if (ops.missionInfo.amEvacDestination) {
                if (!missionTargetEvacDestination.gameObject.activeSelf && amInFrontOfCameraFlag) {
                    missionTargetEvacDestination.gameObject.SetActive(true);
                } else {
                    if (missionTargetEvacDestination.gameObject.activeSelf && !amInFrontOfCameraFlag) {
                        missionTargetEvacDestination.gameObject.SetActive(false);
                    }
                }
                missionArrowActive = true;
                missionArrowColor = missionTargetEvacDestination.color;
            } else {
                if (missionTargetEvacDestination.gameObject.activeSelf) {
                    missionTargetEvacDestination.gameObject.SetActive(false);
                }
            }

            // The arrow is only recoloured here; LateUpdate decides whether it is shown, depending
            // on whether the ship is on screen.
            if (missionArrowActive) {
                missionTargetArrow.color = missionArrowColor;
            } else {
                if (missionTargetArrow.gameObject.activeSelf) {
                    missionTargetArrow.gameObject.SetActive(false);
                }
            }
        }

        private Vector3 origin;
        private Vector3 targetScreenPosition;
        private Vector2 targetPositionDifference;
        private bool amInFrontOfCameraFlag;

        /// <summary>
        /// Runs after the frame's updates so the overlay uses this frame's ship and camera
        /// positions.
        /// </summary>
        private void LateUpdate(){
            // A destroyed Unity object compares equal to null, so losing the ship leads to the
            // teardown branch below.
            if(ops != null){
                //transform into screen space
                amInFrontOfCameraFlag = amInFrontOfCamera();

                // Depth is dropped by the cast; the overlay root is placed at the model's pixel
                // position.
                Vector2 positionInScreenCoords = (Vector2)sceneService.getCamera().WorldToScreenPoint(ops.unitPrefabInfo.shipModel.transform.position);
                transform.position = positionInScreenCoords;

                if (h == null) {
                    h = ops.getHullObject();
                }

                if(h != null){
                    // Fill is current hull over max hull. For example, 250 of 1000 gives 0.25, and
                    // all three panel bars share that fill and the matching bar colour.
                    float healthFillAmount = (float)h.getHull() / (float)h.getMaxHull();
                    Color c = Colors.getBarColor(healthFillAmount, Bars.Hull);
                    detailedHealthBar.fillAmount = healthFillAmount;
                    detailedHealthBar.color = c;
                    simpleHealthBar.fillAmount = healthFillAmount;
                    simpleHealthBar.color = c;
                    tinyHealthBar.fillAmount = healthFillAmount;
                    tinyHealthBar.color = c;
                }

                // This ship's own boarding bar is shown when an opposing faction is aboard or its
                // tickets are below the maximum.
                bool uiPermissableCapture = ops.marines.opposingFaction != null || ops.marines.tickets < Marines.maxTickets;
                // A ship docked on a surface while on a capture job shows the bar of the ship it
                // is boarding.
                bool uiPermissableHost = ops.aiControl.state.GetJob() == AI.Job.Capture && ops.aiControl.state.GetMoveAction() == AI.MoveActions.DockedSurface;
                OperationsControl captureTarget = null;
                if(uiPermissableCapture) {
                    captureTarget = ops;
                }else if(uiPermissableHost){
                    // The boarded ship is reached through the part this ship targets.
                    captureTarget = ops.aiControl.getTargettedPart().getOps();
                }

                // Only a change of rank index refreshes the rank icon, so the icon service is not
                // queried every frame.
                if(cachedVeterancyData.rankIndex != ops.databaseShip.shipStock.veterancyData.rankIndex) {
                    updateVeterancy();
                }

                // When either condition holds, captureTarget was set above, so it is non-null
                // inside this branch.
                if ((uiPermissableCapture || uiPermissableHost) && amInFrontOfCamera()) {
                    detailedCaptureBarOuter.gameObject.SetActive(true);
                    simpleCaptureBarOuter.gameObject.SetActive(true);
                    // tickets is the defender's share of the bar and the capturing bar takes the
                    // rest. For example, 30 of 100 tickets gives a defending fill of 0.3 and a
                    // capturing fill of 0.7.
                    float tickets = (float)captureTarget.marines.tickets / Marines.maxTickets;
                    detailedCaptureBarCapturing.fillAmount = 1 - tickets;
                    detailedCaptureBarDefending.fillAmount = tickets;
                    detailedCaptureBarDefending.color = captureTarget.iff.faction.mapColor;
                    simpleCaptureBarCapturing.fillAmount = 1 - tickets;
                    simpleCaptureBarDefending.fillAmount = tickets;
                    simpleCaptureBarDefending.color = captureTarget.iff.faction.mapColor;
                    // Boarding force numbers are shown only in the Default docking mode. Otherwise
                    // the text is cleared.
                    if (ops.databaseShip.shipStock.commandDockingMode == JALNERO.Core.DFScript.Missions.CommandDockingModes.Default) {
                        detailedCaptureNumberCapturing.text = captureTarget.marines.opposingForce.ToString();
                        detailedCaptureNumberDefending.text = captureTarget.marines.friendlyForce.ToString();
                    } else {
                        detailedCaptureNumberCapturing.text = "";
                        detailedCaptureNumberDefending.text = "";
                    }

                    // The capturing bar keeps its previous colour while no opposing faction is
                    // set.
                    if (captureTarget.marines.opposingFaction != null) {
                        detailedCaptureBarCapturing.color = captureTarget.marines.opposingFaction.mapColor;
                        simpleCaptureBarCapturing.color = captureTarget.marines.opposingFaction.mapColor;
                    }
                } else {
                    detailedCaptureBarOuter.gameObject.SetActive(false);
                    simpleCaptureBarOuter.gameObject.SetActive(false);
                }

                // Paths and pulses are only rebuilt while the AI lines are enabled, so hidden
                // lines cost no path queries.
                if(isActiveLines()){
                    updateOrderLines();
                    if(pulseTicker.tick()){
                        initPulse();
                    }
                    updatePulse();
                }

                // Vertical lines run before updateSelectedState, while mission icons and the item
                // sprite run after it and use the amInFrontOfCameraFlag set above.
                updateVerticalLines();

                updateSelectedState();

                updateMissionIcons();

                updateItemSprite();

                // The arrow starts at the screen centre each frame; the rotation and translation
                // below move it out toward the target's direction.
                if (missionArrowActive) {
                    // icon
                    missionTargetArrow.transform.position = new Vector2(Screen.width / 2, Screen.height / 2);

                    targetScreenPosition = sceneService.getCamera().WorldToScreenPoint(ops.transform.position);

                    // The arrow is only needed when the ship projects behind the camera or outside
                    // the screen rectangle; an on-screen ship hides it.
                    if (targetScreenPosition.z < 0 ||
                        targetScreenPosition.x <= 0 ||
                        targetScreenPosition.x >= Screen.width ||
                        targetScreenPosition.y <= 0 ||
                        targetScreenPosition.y >= Screen.height) {

                        origin = new Vector2(Screen.width / 2, Screen.height / 2);

                        // Points behind the camera project mirrored, so both the point and the
                        // centre are negated, which reverses the direction from centre to target.
                        // For example, on a 1920×1080 screen, a point behind the camera that
                        // projects at (1200, 540) gives a difference of (-240, 0), so the arrow
                        // points left.
                        if (targetScreenPosition.z < 0) {
                            targetScreenPosition *= -1;
                            origin *= -1;
                        }

                        // Assigning the difference to a Vector2 discards the z component.
                        targetPositionDifference = targetScreenPosition - origin;

                        if (!missionTargetArrow.gameObject.activeSelf) {
                            missionTargetArrow.gameObject.SetActive(true);
                        }

                        // Vector2.Angle gives an unsigned angle from straight up, so targets to
                        // the right are turned into 360 minus that angle. For example, a target
                        // straight right gives 90, which becomes 270 and turns the arrow's up axis
                        // to face right.
                        float targetAngle = Vector2.Angle(new Vector2(0f, 1f), targetPositionDifference);
                        if (targetPositionDifference.x > 0f) {
                            targetAngle = 360f - targetAngle;
                        }
                        missionTargetArrow.transform.eulerAngles = new Vector3(0, 0, targetAngle);
                        // Translate moves along the arrow's rotated up axis, placing it 40% of the
                        // screen height out from the centre toward the target.
                        missionTargetArrow.transform.Translate(0f, Screen.height * 0.4f, 0f);

                    } else {
                        if (missionTargetArrow.gameObject.activeSelf) {
                            missionTargetArrow.gameObject.SetActive(false);
                        }
                    }
                }
                
                //String
                if (ops.databaseShip.shipStock.uiLabel != "" && amInFrontOfCameraFlag) {
                    if (!missionLabelContainer.activeSelf) {
                        missionLabelContainer.SetActive(true);
                    }
                    if (missionLabel.text != ops.databaseShip.shipStock.uiLabel) {
                        missionLabel.text = ops.databaseShip.shipStock.uiLabel;
                    }
                } else {
                    if (missionLabelContainer.activeSelf) {
                        missionLabelContainer.SetActive(false);
                    }
                }
                
            }else{
                // The overlay object and its three line groups are removed together, and the
                // events are unhooked so no handler runs against the lost ship.
                Destroy(gameObject);
                aiLines.destroy();
                pulseLines.destroy();
                verticalLines.destroy();
                deregisterEvents();
            }
        }

        /// <summary>
        /// Pulse timing uses scaled Time.time, while the order lines use unscaled time.
        /// </summary>
        private void initPulse(){
            pulseStart = Time.time;
            pulseEnd = Time.time + pulseDuration;
        }

        /// <summary>
        /// Builds one short three-point line per path segment, centred at the pulse's progress
        /// along that segment. After pulseEnd it passes empty lists, so no pulse is drawn.
        /// </summary>
        private void updatePulse(){
            List<List<Vector3>> pulseCoords = new List<List<Vector3>>();
            List<Color> pulseColours = new List<Color>();

            // dist runs from 0 to 1 over the pulse, and the window is dist ± pulseSize clamped to
            // 0..1. For example, at 0.25 s, dist = 0.5, so on a 100-unit segment the points lie
            // 40, 50 and 60 units from its start.
            if(Time.time < pulseEnd){
                float dist = ( Time.time - pulseStart ) / pulseDuration;
                float distA = Mathf.Max( dist - pulseSize, 0);
                float distB = Mathf.Min( dist + pulseSize, 1);

                for(int i=0; i<lineVectors.Count; i++){
                    for(int j=0; j<lineVectors[i].Count; j++){
                        // Each segment runs from the previous point to the current one, so the
                        // first point of each path only serves as a start.
                        if(j > 0){
                            float distance = Vector3.Distance( lineVectors[i][j-1], lineVectors[i][j] );

                            Vector3 preWaypoint = Vector3.MoveTowards( lineVectors[i][j-1], lineVectors[i][j], distance * distA);
                            Vector3 waypoint = Vector3.MoveTowards( lineVectors[i][j-1], lineVectors[i][j], distance * dist);
                            Vector3 postWaypoint = Vector3.MoveTowards( lineVectors[i][j-1], lineVectors[i][j], distance * distB);

                            pulseCoords.Add( new List<Vector3>() {
                                preWaypoint,
                                waypoint,
                                postWaypoint
                            });
                            pulseColours.Add(Colors.pulse);
                        }
                    }
                }
            }
            pulseLines.createLinesFromVector3(pulseCoords, pulseColours);
        }

        /// <summary>
        /// Sets up the name, hull, group number and rank icon for a new ship; it does not create
        /// the line groups, which Start does.
        /// </summary>
        public void setOps(OperationsControl ops){
            this.ops = ops;
            // show the name of the JumpLine instead of a named ship when UI is visible
            if (ops.wormholeTraffic != null && ops.jumpsTo != null) {
                nameText.text = ops.jumpsTo.name;
            }else{
                nameText.text = ops.databaseShip.getName();
            }
            h = this.ops.getHullObject();

            // The group number lookup ignores its event arguments, so null arguments work for a
            // direct call.
            setGroupNumber(null, null);

            updateVeterancy();
        }

        private VeterancyData cachedVeterancyData;
        /// <summary>
        /// Updates the cache together with the icon so LateUpdate's rank comparison stops firing
        /// until the next promotion.
        /// </summary>
        private void updateVeterancy() {
            cachedVeterancyData = ops.databaseShip.shipStock.veterancyData;
            detailedRankImage.sprite = Service<IconService>.GetInstance().getRankIcon(ops.databaseShip.shipStock.veterancyData.rankIndex);
        }

        /// <summary>
        /// Handles every selection-group change by looking up this ship's group again; -1 means the
        /// ship is in no group and clears all three labels.
        /// </summary>
        public void setGroupNumber(object sender, GameEventArgsOps e){
            int groupID = ShipSelection.findSelectionGroup(ops);
            if(groupID != -1){
                string groupNum = ( groupID ).ToString();
                detailedGroupNumber.text = groupNum;
                simpleGroupNumber.text = groupNum;
                tinyGroupNumber.text = groupNum;
            }else{
                detailedGroupNumber.text = "";
                simpleGroupNumber.text = "";
                tinyGroupNumber.text = "";
            }
        }

        public void setMouse(bool mouseStatus){
            isActiveFromMouse = mouseStatus;
        }

        /// <summary>
        /// Only in move mode, and only when the ship sits more than 2 units above or below the
        /// selection's average height, a line runs from the ship to its point projected onto that
        /// height, with a flat circle drawn around the projected point.
        /// </summary>
        public void updateVerticalLines(){
            if(MousePointer.GetMode() == MouseModes.Move && Mathf.Abs(ShipSelection.averageSelectionPosition.y - ops.gameObject.transform.position.y) > 2.0f){
                verticalLines.enable(true);
                Vector3 project = new Vector3(
                    ops.gameObject.transform.position.x,
                    ShipSelection.averageSelectionPosition.y,
                    ops.gameObject.transform.position.z
                );
                List<List<Vector3>> verticalCoordsSets = new List<List<Vector3>>();
                verticalCoordsSets.Add(new List<Vector3>(){
                    project,
                    ops.gameObject.transform.position
                });
                // Both the line and the circle use the same indicator colour, one entry per
                // coordinate list.
                verticalCoordsSets.Add(FlatCircle.getCoords(project, 4.0f));
                verticalLines.createLinesFromVector3(verticalCoordsSets, new List<Color>(){
                    Colors.verticalPiePlateIndicator,
                    Colors.verticalPiePlateIndicator
                });
            }else{
                verticalLines.enable(false);
            }
        }

        /// <summary>
        /// Chooses which panel shows and whether order lines are on, from flight mode, hover and
        /// selection. Flight modes other than capital ship and fighter leave everything as it was.
        /// </summary>
        public void updateSelectedState(){
            // Signed depth along the camera's forward axis; a negative value means the ship is
            // behind the main camera.
            float distFromCamera = Vector3.Dot(ops.gameObject.transform.position - GameManager.mainCamera.transform.position, GameManager.mainCamera.transform.forward);

            //capship
            if(ops.databaseShip.shipData.flightMode == FlightModes.CapitalShip){
                // Capital ships show the detailed panel with lines when hovered, the simple panel
                // when selected, and nothing otherwise.
                if(isActiveFromMouse){
                    info_detailed(true);
                    info_simple(false);
                    info_tiny(false);
                    info_line(true);
                }else if(ShipSelection.selectedShipOps.Contains(ops)){
                    info_detailed(false);
                    info_simple(true);
                    info_tiny(false);
                    // Selected ships show lines only while fewer than linesStayAfterOrderFor
                    // seconds have passed since the most recent order.
                    if(ShipUIManager.mostRecentOrder + linesStayAfterOrderFor > Time.unscaledTime){
                        info_line(true);
                    }else{
                        info_line(false);
                    }
                }else{
                    info_detailed(false);
                    info_simple(false);
                    info_tiny(false);
                    info_line(false);
                }
            }else{
                if(ops.databaseShip.shipData.flightMode == FlightModes.Fighter){
                    if(isActiveFromMouse){
                        // A hovered fighter in its own squadron gets the detailed panel and lines;
                        // any other hovered fighter gets the tiny panel with line state left
                        // unchanged.
                        if(ops.formationNode.isAssignedToOwn(FormationType.Squadron)){
                            info_detailed(true);
                            info_simple(false);
                            info_tiny(false);
                            info_line(true);
                        }else{
                            info_detailed(false);
                            info_simple(false);
                            info_tiny(true);
                        }
                    }else if(ShipSelection.selectedShipOps.Contains(ops)){
                        // A selected fighter shows the simple panel only in a squadron of more
                        // than one ship; otherwise it falls back to the tiny panel.
                        if(ops.formationNode.isAssignedToOwn(FormationType.Squadron) && ops.formationNode.getMyFormation(FormationType.Squadron).getCount() > 1.0f){
                            info_detailed(false);
                            info_simple(true);
                            info_tiny(false);
                            if(ShipUIManager.mostRecentOrder + linesStayAfterOrderFor > Time.unscaledTime){
                                info_line(true);
                            }else{
                                info_line(false);
                            }
                        }else{
                            info_detailed(false);
                            info_simple(false);
                            info_tiny(true);
                        }
                    }else{
                        info_detailed(false);
                        info_simple(false);
                        info_tiny(false);
                        info_line(false);
                    }
                }
            }

            // hide when behind the camera
            if (distFromCamera < 0) {
                // Only panels are hidden here; the line state chosen above stays as it is.
                info_detailed(false);
                info_simple(false);
                info_tiny(false);
            }
        }

        /// <summary>
        /// Thresholds for updateItemSprite: the icon stays invisible within 800 units and reaches
        /// full alpha 1800 units beyond that.
        /// </summary>
        private float showAfterDistance = 800.0f;
        private float fadeSpan = 1800.0f;

        /// <summary>
        /// Line scales must be updated before resetOrderUI, which reads them to size and tint the
        /// lines.
        /// </summary>
        private void updateOrderLines(){
            updateLineScale();
            resetOrderUI(null, null);
        }

        /// <summary>
        /// Called with null from updateOrderLines to always rebuild, or from the order event with
        /// the ships that got the order, in which case only a listed ship redraws.
        /// </summary>
        private void resetOrderUI(object sender, GameEventArgsOpsList e){
            if(e == null || e.opsList.Contains(ops)){
                Color col = Color.white;
                List<Color> cols;
                List<float> scales;
                // With no attack action, the single movement path is drawn in the move colour;
                // otherwise the pather's attack paths are drawn, possibly several, in the attack
                // colour.
                if(ops.aiControl.state.GetAttackAction() == AI.AttackActions.None){
                    List<Vector3> vecs = ops.aiControl.pather.getAIVectors();
                    lineVectors = new List<List<Vector3>>(){
                        vecs
                    };
                    col = Colors.move;
                }else{
                    lineVectors = ops.aiControl.pather.getAIAttackVectors();
                    col = Colors.attack;
                }

                cols = new List<Color>();
                scales = new List<float>();

                // New lines start white and shift to the order colour as lineColorScale reaches 1;
                // every path gets the same colour and length scale.
                Color fullCol = Color.Lerp(Color.white, col, lineColorScale);
                for(int i=0; i<lineVectors.Count; i++){
                    cols.Add(fullCol);
                    scales.Add(lineScale);
                }

                aiLines.createLinesFromVector3(lineVectors, cols, scales);
            }
        }

        /// <summary>
        /// Each panel toggle calls SetActive only when the state actually changes.
        /// </summary>
        public void info_detailed(bool status){
            if(detailed.activeSelf != status){
                detailed.SetActive(status);
            }
        }

        public void info_simple(bool status){
            if(simple.activeSelf != status){
                simple.SetActive(status);
            }
        }

        public void info_tiny(bool status){
            if(tiny.activeSelf != status){
                tiny.SetActive(status);
            }
        }

        /// <summary>
        /// The path and pulse lines are always switched together.
        /// </summary>
        public void info_line(bool status){
            aiLines.enable(status);
            pulseLines.enable(status);
        }

        /// <summary>
        /// Counts as active only when the detailed or simple panel is shown; the tiny panel does
        /// not count.
        /// </summary>
        public bool isActive(){
            return detailed.activeSelf || simple.activeSelf;
        }

        /// <summary>
        /// Reads the AI path lines only; LateUpdate uses this to decide whether to rebuild paths
        /// and pulses.
        /// </summary>
        public bool isActiveLines(){
            return aiLines.isActive();
        }
    }
}
