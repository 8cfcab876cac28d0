/*
 * Displays one reward drop as a card with a hidden and a revealed side. init picks the side: a
 * boxed drop not yet opened starts hidden with a crate sprite coloured by rarity, while an opened
 * boxed drop or an UnboxedDrop starts revealed. showRevealedSide opens an unopened box, then fills
 * exactly one award container chosen by the award's type, with the blueprint container as the
 * fallback for every unmatched type. The revealed flag makes that filling happen once per card;
 * later calls only flip the sides.
 */
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Common.DropAwards;
using JALNERO.Core.Data.Ship;
using UnityEngine.UI;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Modals
{
    public class RewardItem : MonoBehaviour {

        public GameObject unrevealedSide;
        public GameObject revealedSide;
        public Image unrevealedImage;

        [Header("Award Type Containers")]
        public GameObject revealedShip;    
        public GameObject revealedCash;
        public GameObject revealedBlueprint;
        public GameObject revealedResearch;
        public GameObject revealedProtomatter;

        [Header("Blueprint Award")]
        public Image blueprintImage;
        public Image blueprintBorder;
        public Text blueprintName;
        public Text blueprintEffectText;
        public GameObject blueprintNewContainer;

        [Header("Ship Award")]
        public Image revealedShipImage;
        public Image revealedShipBorder;
        public Text revealedShipName;
        public Text revealedShipEffectText;

        [Header("Cash Award")]
        public Text revealedCashAmount;

        [Header("Research Award")]
        public Text revealedResearchAmount;

        [Header("Protomatter Award")]
        public Text revealedProtomatterAmount;

        private IDrop itemDrop;

        /// <summary>
        /// init does not reset this, so calling init again on a revealed card flips sides without
        /// refilling the award containers.
        /// </summary>
        public bool revealed;
        public void init(IDrop drop) {
            this.itemDrop = drop;            

            // A drop that is neither an IBoxedDrop nor an UnboxedDrop leaves both sides as they
            // were.
            IBoxedDrop boxedDrop = itemDrop as IBoxedDrop;

            if (boxedDrop != null) {
                if (!boxedDrop.isOpened()) {
                    showHiddenSide();
                } else {
                    showRevealedSide();
               }
            }

            if (itemDrop is UnboxedDrop) {
                showRevealedSide();
            }
        }

        public void showHiddenSide() {
            unrevealedSide.SetActive(true);
            revealedSide.SetActive(false);

            IBoxedDrop boxedDrop = itemDrop as IBoxedDrop;

            if (boxedDrop != null) {                
                // Only Common, Uncommon and Rare load a sprite; any other rarity leaves the
                // current sprite unchanged. Resources.Load returns null if the path is missing.
                switch (boxedDrop.getRarity()) {
                    case ItemDropFactory.Rarity.Common:
                        unrevealedImage.sprite = Resources.Load<Sprite>("UI/renders/pickup/supply_green");
                        break;
                    case ItemDropFactory.Rarity.Uncommon:
                        unrevealedImage.sprite = Resources.Load<Sprite>("UI/renders/pickup/supply_blue");
                        break;
                    case ItemDropFactory.Rarity.Rare:                    
                        unrevealedImage.sprite = Resources.Load<Sprite>("UI/renders/pickup/supply_purple");
                        break;
                }

            }
        }

        public void showRevealedSide() {
            unrevealedSide.SetActive(false);
            revealedSide.SetActive(true);

            // Guard so that opening the box and filling the award happen only once.
            if (!revealed) {
                revealed = true;

                Debug.Log("Not revealed");

                IBoxedDrop boxedDrop = itemDrop as IBoxedDrop;

                if (boxedDrop != null) { 
                    Debug.Log("Will reveal");

                    // Revealing the card is what opens the box here; a box that is already open is
                    // not opened again.
                    if (!boxedDrop.isOpened()) {
                        boxedDrop.open();
                    }
                }

                // Checked in order ResourceAward, ResearchAward, ProtomatterAward, ShipAward; each
                // branch shows its own container and hides the other four.
                if (itemDrop.getAward() is ResourceAward) {
                    this.revealedShip.SetActive(false);
                    this.revealedCash.SetActive(true);
                    this.revealedResearch.SetActive(false);
                    this.revealedProtomatter.SetActive(false);
                    this.revealedBlueprint.SetActive(false);
                    this.revealedCashAmount.text = itemDrop.getAward().getDescription();
                } else if (itemDrop.getAward() is ResearchAward) {
                    this.revealedShip.SetActive(false);
                    this.revealedCash.SetActive(false);
                    this.revealedResearch.SetActive(true);
                    this.revealedProtomatter.SetActive(false);
                    this.revealedBlueprint.SetActive(false);                    
                    this.revealedResearchAmount.text = itemDrop.getAward().getDescription();
                } else if (itemDrop.getAward() is ProtomatterAward) {
                    this.revealedShip.SetActive(false);
                    this.revealedCash.SetActive(false);
                    this.revealedResearch.SetActive(false);
                    this.revealedProtomatter.SetActive(true);
                    this.revealedBlueprint.SetActive(false);
                    this.revealedProtomatterAmount.text = itemDrop.getAward().getDescription();
                } else if (itemDrop.getAward() is ShipAward) {
                    this.revealedShip.SetActive(true);
                    this.revealedCash.SetActive(false);
                    this.revealedResearch.SetActive(false);
                    this.revealedProtomatter.SetActive(false);
                    this.revealedBlueprint.SetActive(false);                   
                    this.revealedShipImage.sprite = itemDrop.getAward().getIcon();
                    this.revealedShipName.text = itemDrop.getAward().getName();
                    this.revealedShipEffectText.text = itemDrop.getAward().getDescription();
                } else {                
                    this.revealedShip.SetActive(false);
                    this.revealedCash.SetActive(false);
                    this.revealedResearch.SetActive(false);
                    this.revealedProtomatter.SetActive(false);
                    this.revealedBlueprint.SetActive(true);
                    this.blueprintImage.sprite = itemDrop.getAward().getIcon();
                    this.blueprintName.text = itemDrop.getAward().getName();
                    this.blueprintEffectText.text = itemDrop.getAward().getDescription();

                    // Turret blueprint icons are drawn at 80% opacity; all other icons are fully
                    // opaque.
                    if (itemDrop.getAward() is TurretBlueprintAward) {
                        blueprintImage.color = new Color(1.0f, 1.0f, 1.0f, 0.8f);
                    } else {
                        blueprintImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    }

                    // A new blueprint swaps the effect text for the new marker; otherwise neither
                    // object is toggled here.
                    if (itemDrop.getAward().wasNew()) {
                        this.blueprintEffectText.gameObject.SetActive(false);
                        this.blueprintNewContainer.SetActive(true);
                    } 
                }
            }
        }
    }
}
