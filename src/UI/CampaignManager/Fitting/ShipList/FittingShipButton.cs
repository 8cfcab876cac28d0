using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Fitting.ShipList
{
    /// <summary>
    /// Ship button that starts bound to ShipStock data and switches to the live ship (ops) once it
    /// arrives.
    /// </summary>
    class FittingShipButton : MonoBehaviour, IPointerClickHandler, ISelectable
    {
        public OperationsControl ops;
        public ShipStock ss;
        //sets references to the specific gameObjects in the prefab.
        public Text text;
        public Image icon;
        public Image healthBar;
        public Image healthBarBG;
        public Image spinner;
        public Image buttonImage;
        public Button button;
        public Image selectedImage;
        public GameObject go;
        public Hull h;

        /// <summary>
        /// Initializer for ship stock data, simplified since we only need a few things 
        /// </summary>
        public void init(ShipStock ss)
        {
            // Stock-only init leaves ops and h unset, so Update draws no health bar until the ship
            // arrives.
            ShipData shipData = ss.getGameData<ShipData>();

            this.text.text = Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName);
            this.icon.sprite = ss.getGameData<ShipData>().sprite;
            this.ss = ss;
        }

        public void init(OperationsControl ops)
        {
            this.ops = ops;
            this.text.text = Localize.GetText(ops.databaseShip.shipData.getTranslationKey("displayName"), ops.databaseShip.shipData.displayName);
            this.icon.sprite = ops.databaseShip.shipData.sprite;

            h = this.ops.getHullObject();
            go = ops.gameObject;
        }

        /// <summary>
        /// Covers event hooking up when first spawned unarrived. When it hits NewShip trigger, we get
        /// the ops from this event and we change to the bindings for ops rather than just ship data
        /// </summary>
        public void updateForArrivedShip(object sender, GameEventArgsOps e)
        {
            // Matches the arriving ship to this button by its stock; the handler is unhooked first
            // so a later NewShip event cannot rebind it.
            if (e.source.databaseShip.shipStock == ss)
            {
                Service<SupervisorService>.GetInstance().events.NewShip -= this.updateForArrivedShip;
                init(e.source);
            }
        }

        public void Update()
        {
            if (ops != null && h != null)
            {
                // Health fill is current over max hull, e.g. 300 of 1200 gives 0.25.
                float ratio = (float)h.getHull() / (float)h.getMaxHull();
                healthBar.fillAmount = ratio;
                healthBar.color = Colors.getBarColor(ratio, Bars.Hull);
            }
        }

        public void OnPointerClick(PointerEventData data)
        {
            var button = data.button;
        }


        public void updateHighlightState()
        {
            // Highlight shows only when the globally selected fitting ship has this button's
            // stock.
            if (FittingUIService.selectedShip.shipStock == ss)
            {
                selectedImage.gameObject.SetActive(true);
            }
            else
            {
                selectedImage.gameObject.SetActive(false);
            }
                
        }
    }
}
