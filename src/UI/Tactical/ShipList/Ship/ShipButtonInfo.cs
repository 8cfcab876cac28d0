/*
 * Fills a ship button's visuals and its hover details panel from a loadout: the picture, the
 * capability icons, the rank, the health bar, and module, strength and weapon sublists. The
 * ShipStock overload builds a loadout through the match's loadout manager and forwards the stock's
 * veterancy and hull fraction to the loadout overload, which does the setup. During setup the
 * details panel is moved under detailsFolder, so it lives outside the button's own hierarchy. Two
 * hover flags, one set by the button and one by the panel, decide in Update whether the panel is
 * shown. setAvailable and setDeploying switch the button between its normal look and a faded state
 * with a spinner.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using JALNERO.Core;
using JALNERO.Core.GameState;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState.Loadouts;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class ShipButtonInfo : MonoBehaviour
    {
        //The ship loadout the button will be associated with.
        public LoadoutData loadout;

        public Image picture;
        public Image rankIcon;
        public Image healthBar;
        public Image healthBarBG;
        public Image spinner;
        public Image buttonImage;
        public Button button;
        public Image selectedImage;

        public Text commandPointCost;

        //Details panel configuration
        public GameObject detailsFolder;

        public GameObject repairIcon;
        public GameObject hangarIcon;
        public GameObject antiMissileIcon;
        public GameObject antiAirIcon;
        public GameObject harvestIcon;
        public GameObject captureIcon;

        [Header("Details panel")]
        public TextMeshProUGUI detailsDesignName;
        public GameObject detailsPanel;
        public GameObject detailsRepairIcon;
        public GameObject detailsHangarIcon;
        public GameObject detailsAntiMissileIcon;
        public GameObject detailsAntiAirIcon;
        public GameObject detailsHarvestIcon;
        public GameObject detailsCaptureIcon;
        public Text detailsMarkNumber;
        public Image detailsIcon;
        public GameObject detailsRankContainer;
        public TextMeshProUGUI detailsRankName;
        public Image detailsRankIcon;
        public StrongList detailsStrongList;
        public ModuleList detailsModuleList;
        public WeaponList detailsWeaponList;

        //Service references
        protected IconService iconService;
        protected CommandPointService commandPointService;

        //Status trackers
        protected bool isOverDetails = false;
        protected bool isOverButton = false;

        public LoadoutManager loadoutManager;

        void Start()
        {
            // The panel starts hidden; Update shows it only while the button or the panel is
            // hovered.
            detailsPanel.SetActive(false);
            iconService = Service<IconService>.GetInstance();
            commandPointService = Service<CommandPointService>.GetInstance();
        }

        public void OnDestroy()
        {
            // init moves detailsPanel under detailsFolder, so it is no longer a child of this
            // button and would outlive it unless it is destroyed here.
            Destroy(detailsPanel);
        }

        public void OnDisable()
        {
            // Clears both hover flags, so the panel is not held open after the button comes back
            // from being disabled. OnPointerExit is virtual, so a subclass override runs here with
            // null event data.
            OnDetailsPointerExit();
            OnPointerExit(null);
        }

        //Update the button health bar based on a specified hull percentage.
        public void updateHealth(float hullFraction)
        {
            // fillAmount takes a 0 to 1 fraction; for example, 0.75 fills three quarters of the
            // bar, and the colour is picked from the same fraction.
            healthBar.fillAmount = hullFraction;
            healthBar.color = Colors.getBarColor(hullFraction, Bars.Hull);
        }

        //Initialize with ships from stock file. Allows for more details, including rank and health information.
        public void init(ShipStock shipStock)
        {
            //Get loadout manager from the supervisor
            loadoutManager = Service<SupervisorService>.GetInstance().match.state.loadoutManager;

            // A fresh loadout is created from the stock's ship preset, and the stock's rank and
            // hull fraction are passed along with it.
            init(
                loadoutManager.Create(shipStock.getShipPreset()),
                shipStock.veterancyData,
                shipStock.getHullAsFraction()
            );
        }

        //Initialize from either a ship loadout, or a prefab ship.
        public void init(LoadoutData loadout, VeterancyData rank = null, float averageHealth = -1)
        {
            this.loadout = loadout;

            //Get loadout manager from the supervisor
            loadoutManager = Service<SupervisorService>.GetInstance().match.state.loadoutManager;

            //Set design name
            if (loadout != null)
            {
                // The loadout manager supplies the design name for this loadout and its ship data.
                detailsDesignName.text = loadoutManager.GetName(loadout, loadout.getShipData());
            }
            else
            {
                detailsDesignName.text = Localize.GetText(loadout.getShipData().getTranslationKey("displayName"), loadout.getShipData().displayName);
            }

            //Set main picture
            picture.sprite = loadout.getShipData().renderedSprite;


            //details:
            detailsModuleList.init(loadout);
            // All three detail sublists are rebuilt from the same loadout, so they describe the
            // same design.
            detailsStrongList.init(loadout);
            detailsWeaponList.init(loadout);

            //Move the details panel to the details folder
            detailsPanel.transform.SetParent(detailsFolder.transform);

            //Init which icons are displayed based on loadout.
            initIcons(loadout);
            //Init rank
            initRank(rank);

            // The details panel uses the ship's plain sprite, while the button picture above uses
            // renderedSprite.
            detailsIcon.sprite = loadout.getShipData().sprite;
        }

        //Initialize the rank data and icons, including details panel.
        public void initRank(VeterancyData rank)
        {
            // With no rank data, the panel hides its rank section and the button falls back to the
            // rank-0 icon.
            if (rank == null)
            {
                detailsRankContainer.gameObject.SetActive(false);
                // rankIcon is optional; the null checks let button prefabs without a rank icon use
                // this method.
                if (rankIcon != null)
                {
                    rankIcon.sprite = Service<IconService>.GetInstance().getRankIcon(0);
                }
            }
            else
            {
                detailsRankContainer.gameObject.SetActive(true);

                // The panel shows rank details only above rank 0. For example, rankIndex 2 shows
                // that rank's icon and localized name, while rankIndex 0 hides the section but
                // still sets the button's rank-0 icon below.
                if (rank.rankIndex > 0)
                {
                    detailsRankIcon.sprite = Service<IconService>.GetInstance().getRankIcon(rank.rankIndex);
                    detailsRankName.text = Localize.GetText(rank.getTranslationKey("displayName"), rank.displayName);

                    if (detailsRankContainer != null)
                    {
                        detailsRankContainer.SetActive(true);
                    }
                }
                else
                {
                    if (detailsRankContainer != null)
                    {
                        detailsRankContainer.SetActive(false);
                    }
                }
                if (rankIcon != null)
                {
                    rankIcon.sprite = Service<IconService>.GetInstance().getRankIcon(rank.rankIndex);
                }
            }
        }

        //Initialize some variables used for styling
        public void initIcons(LoadoutData loadout)
        {
            //Initialize icons
            if (loadout.canRepair())
            {
                // Each capability switches the compact button icon and its details-panel twin
                // together, so the two views always agree.
                repairIcon.SetActive(true);
                detailsRepairIcon.SetActive(true);
            }
            else
            {
                repairIcon.SetActive(false);
                detailsRepairIcon.SetActive(false);
            }
            if (loadout.hasHangar())
            {
                hangarIcon.SetActive(true);
                detailsHangarIcon.SetActive(true);
            }
            else
            {
                hangarIcon.SetActive(false);
                detailsHangarIcon.SetActive(false);
            }
            if (loadout.hasAA())
            {
                antiAirIcon.SetActive(true);
                detailsAntiAirIcon.SetActive(true);
            }
            else
            {
                antiAirIcon.SetActive(false);
                detailsAntiAirIcon.SetActive(false);
            }
            if (loadout.hasAM())
            {
                antiMissileIcon.SetActive(true);
                detailsAntiMissileIcon.SetActive(true);
            }
            else
            {
                antiMissileIcon.SetActive(false);
                detailsAntiMissileIcon.SetActive(false);
            }
            if (loadout.canHarvest())
            {
                harvestIcon.SetActive(true);
                detailsHarvestIcon.SetActive(true);
            }
            else
            {
                harvestIcon.SetActive(false);
                detailsHarvestIcon.SetActive(false);
            }
            if (loadout.canCapture())
            {
                captureIcon.SetActive(true);
                detailsCaptureIcon.SetActive(true);
            }
            else
            {
                captureIcon.SetActive(false);
                detailsCaptureIcon.SetActive(false);
            }
        }

        //Update calls
        public virtual void Update()
        {
            // Either flag keeps the panel open, so the pointer can move from the button onto the
            // panel without closing it.
            if (isOverDetails || isOverButton)
            {
                activateDetails();
            }
            else
            {
                deactivateDetails();
            }
        }

        //Extendable - allow for override
        public virtual void OnPointerEnter(PointerEventData data)
        {
            isOverButton = true;
        }

        //Extendable - allow for override
        public virtual void OnPointerExit(PointerEventData data)
        {
            isOverButton = false;
        }

        //Custom event for marking the details panel as hovered
        public void OnDetailsPointerEnter()
        {
            isOverDetails = true;
        }

        //Custom event for marking the details panel as unhovered
        public void OnDetailsPointerExit()
        {
            isOverDetails = false;
        }

        //Show the details tooltip
        public void activateDetails()
        {
            // The panel's position is set only at the moment it is shown, not every frame. The
            // button's x is treated as the panel's left edge and pulled left if the panel would
            // run past the screen. Example: x 1800, width 300, screen 1920 gives an extent of
            // 2100, so x becomes 1620 and the right edge lands at 1920.
            if (!detailsPanel.activeSelf)
            {
                detailsPanel.SetActive(true);
                float xpos = transform.position.x;
                float xExtent = xpos + ((RectTransform)detailsPanel.transform).rect.width;

                if (xExtent > Screen.width)
                {
                    xpos -= (xExtent - Screen.width);
                }

                // The panel sits 10 units above detailsFolder's y, whatever the button's own
                // height.
                detailsPanel.transform.position = new Vector3(xpos, detailsFolder.transform.position.y + 10, 0);
            }
        }

        //Hide the details tooltip
        public void deactivateDetails()
        {
            if (detailsPanel.activeSelf)
            {
                detailsPanel.SetActive(false);
            }
        }

        //Set button state to available
        public void setAvailable()
        {
            // Reverses setDeploying: clicks are allowed again, the spinner is hidden, and the bars
            // and picture return to full alpha. Only alpha is changed on the bars, so their health
            // colours are kept.
            button.interactable = true;
            spinner.enabled = false;
            spinner.gameObject.SetActive(false);
            spinner.color = new Color(1, 1, 1, 0f);
            Color barColor = healthBar.color;
            barColor.a = 1;
            healthBar.color = barColor;
            Color backgroundColor = healthBarBG.color;
            backgroundColor.a = 1;
            healthBarBG.color = backgroundColor;
            picture.color = new Color(1, 1, 1, 1);
        }

        //Set button state to deploying
        public void setDeploying()
        {
            // The deploying look blocks clicks, shows the spinner, hides both bars by setting
            // alpha 0, and fades the picture to half alpha.
            button.interactable = false;
            spinner.enabled = true;
            spinner.gameObject.SetActive(true);
            spinner.color = new Color(1, 1, 1, 1);
            Color barColor = healthBar.color;
            barColor.a = 0;
            healthBar.color = barColor;
            Color backgroundColor = healthBarBG.color;
            backgroundColor.a = 0;
            healthBarBG.color = backgroundColor;
            picture.color = new Color(1, 1, 1, 0.5f);
        }
    }
}
