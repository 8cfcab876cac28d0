/*
 * Renders one entry in the tech unlock list. init stores the data, checks whether the local
 * player's faction has unlocked it, and shows either its mark level or a locked icon, then sets
 * the localized name and an icon picked by data type. Hovering the entry passes the stored data to
 * the controller so the detail panel shows it.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Animation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALNERO.UI.CampaignManager.Fitting.TechUnlocks
{
    public class TechUnlockItem : MonoBehaviour, IPointerEnterHandler
    {
        public Image icon;
        public Text nameLabel;
        public Text markLevel;
        public GameObject markContainer;
        public GameObject lockedIcon;
        public TechUnlockController techUnlockController;

        GameDataGlobal gameData;

        /// <summary>
        /// Build this tech item from a pass in gameData
        /// </summary>
        public void init(GameDataGlobal newGameData)
        {
            gameData = newGameData;
            // Unlock state is checked for the local player's faction only.
            bool unlocked = Service<SupervisorService>.GetInstance().match.state.tech.isUnlocked(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, gameData);

            int level = 0;
            //if unlocked show mark item
            if (unlocked)
            {
                // The level is fetched only when unlocked; for locked entries it stays 0 and the
                // mark container is hidden.
                level = Service<SupervisorService>.GetInstance().match.state.tech.getLevel(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction, gameData);
                markContainer.SetActive(true);
                markLevel.text = level.ToString();
                lockedIcon.SetActive(false);
            }
            else
            {
                markContainer.SetActive(false);
                lockedIcon.SetActive(true);
            }
            //render data
            nameLabel.text = Localize.GetText(gameData.getTranslationKey("displayName"), gameData.displayName);

            // Each type keeps its icon in a different field: turrets use largeIcon, ships
            // renderedSprite and modules icon; any other type keeps the sprite copied from the
            // template.
            if (gameData is TurretData)
            {
                TurretData ts = (TurretData)gameData;
                icon.sprite = ts.largeIcon;

            }
            else if (gameData is ShipData)
            {
                ShipData ss = (ShipData)gameData;
                icon.sprite = ss.renderedSprite;
            }
            else if (gameData is ModuleData)
            {
                ModuleData moduleData = (ModuleData)gameData;
                icon.sprite = moduleData.icon;
            }
        }

        /// <summary>
        /// Part of the event system, handle mouse over of the item
        /// </summary>
        public void OnPointerEnter(PointerEventData data)
        {
            // Sends the data that init stored, so an item hovered before init would pass null.
            techUnlockController.updateData(gameData);
        }
    }
}
