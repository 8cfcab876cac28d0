/*
 * Fills one recommended-item row from a tech level entry by looking up its prefab name in the
 * global game data. Ships show their rendered sprite in the ship icon, while turrets and modules
 * show their icon in the blueprint icon; only one of the two icons stays active.
 */
using Localize = JALNERO.Core.Database.Localization.Localize;
using UnityEngine.UI;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.Data;
	using static Core.Data.GameState.StateData;
	using Core.Data.Ship;
	using UnityEngine;

	public class RecommendedItemInfo : MonoBehaviour
	{
		public Image blueprintIcon;
		public Image blueprintShipIcon;
		public Text blueprintLabel;

		public void init(TechLevelData item)
		{
			// Any other data type, or a lookup that finds nothing, leaves the row's label and
			// icons as they were.
			GameDataGlobal libraryItem = GameDataGlobal.findTech(item.techPrefabName);
			if (libraryItem is ShipData)
			{
				ShipData ship = (ShipData)libraryItem;
				this.blueprintLabel.text = Localize.GetText(ship.getTranslationKey("displayName"), ship.displayName);
				this.blueprintShipIcon.sprite = ship.renderedSprite;
				this.blueprintIcon.gameObject.SetActive(false);
				this.blueprintShipIcon.gameObject.SetActive(true);
			}
			else if (libraryItem is TurretData)
			{
				TurretData turretData = (TurretData)libraryItem;
				this.blueprintLabel.text = Localize.GetText(turretData.getTranslationKey("displayName"), turretData.displayName);
				// Turrets use their large icon, and modules use their regular icon.
				this.blueprintIcon.sprite = turretData.largeIcon;
				this.blueprintIcon.gameObject.SetActive(true);
				this.blueprintShipIcon.gameObject.SetActive(false);
			}
			else if (libraryItem is ModuleData)
			{
				ModuleData moduleData = (ModuleData)libraryItem;
				this.blueprintLabel.text = Localize.GetText(moduleData.getTranslationKey("displayName"), moduleData.displayName);
				this.blueprintIcon.sprite = moduleData.icon;
				this.blueprintIcon.gameObject.SetActive(true);
				this.blueprintShipIcon.gameObject.SetActive(false);
			}
		}
	}
}
