/*
 * Shows one tech entry's localized name and, for ship or turret data, its stats in the stat list.
 */
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.Animation;
using JALNERO.UI.Common.BarStats;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Fitting.TechUnlocks
{
    public class TechUnlockData : MonoBehaviour
    {
        public StatListController statListController;
        public TextPrinter itemName;
        public int reverseEngineeringProgress;

        public void initStats(GameData gameData)
        {
            // The translation key is built from "displayName", with the data's displayName passed
            // alongside it.
            itemName.setText(Localize.GetText(gameData.getTranslationKey("displayName"), gameData.displayName));

            // Only ship and turret data get stats; the stat list is hidden for other types.
            statListController.gameObject.SetActive(gameData is ShipData || gameData is TurretData);
            // The data is cast to its concrete type so that the matching init overload of the stat
            // list is called.
            if (gameData is ShipData)
            {
                statListController.init((ShipData)gameData);
            }
            else if (gameData is TurretData)
            {
                statListController.init((TurretData)gameData);
            }
        }
    }
}
