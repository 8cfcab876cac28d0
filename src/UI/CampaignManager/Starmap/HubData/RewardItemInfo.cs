/*
 * Fills one reward row by switching on the container that matches the reward's type and setting
 * its label and icon. Blueprint and ship rewards look up their data by prefab name in the global
 * game data. Resource, research and protomatter rewards print the reward value as text. A reward
 * type the switch does not cover leaves every container unchanged.
 */
using Localize = JALNERO.Core.Database.Localization.Localize;
using UnityEngine.UI;
using TMPro;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.Common.DropAwards;
	using Core.Data;
	using Core.Data.Ship;
	using UnityEngine;
	
	public class RewardItemInfo : MonoBehaviour
	{
		public GameObject blueprintContainer;
		public Image blueprintIcon;
		public Image blueprintShipIcon;
		public Text blueprintLabel;
		
		public GameObject shipContainer;
		public Image shipIcon;
		public Text shipLabel;

		public GameObject resourcesContainer;
		public TextMeshProUGUI resourcesLabel;

		public GameObject researchContainer;
		public TextMeshProUGUI researchLabel;

		public GameObject protomatterContainer;
		public TextMeshProUGUI protomatterLabel;

		public void Awake()
		{
			// Starts with the blueprint, ship and resources containers hidden so that init only
			// has to switch on the one it needs.
			blueprintContainer.SetActive(false);
			shipContainer.SetActive(false);
			resourcesContainer.SetActive(false);
		}

		public void init(MissionData.MissionRewardData rewardItem)
		{
			switch (rewardItem.rewardType)
			{
				// Hull blueprints use the ship's rendered sprite and hide the generic blueprint
				// icon.
				case AwardFactory.AwardType.HullBlueprintAward:
					this.blueprintContainer.SetActive(true);
					ShipData shipBPItem = GameDataGlobal.find<ShipData>(rewardItem.rewardPrefabName);
					this.blueprintLabel.text = Localize.GetText(shipBPItem.getTranslationKey("displayName"), shipBPItem.displayName);
					this.blueprintShipIcon.sprite = shipBPItem.renderedSprite;
					this.blueprintIcon.gameObject.SetActive(false);
					break;
				
				// Turret blueprints use the turret's large icon and hide the ship sprite image.
				case AwardFactory.AwardType.TurretBlueprintAward:
					this.blueprintContainer.SetActive(true);
					TurretData weaponItem = GameDataGlobal.find<TurretData>(rewardItem.rewardPrefabName);
					this.blueprintLabel.text = Localize.GetText(weaponItem.getTranslationKey("displayName"), weaponItem.displayName);
					this.blueprintIcon.sprite = weaponItem.largeIcon;
					this.blueprintShipIcon.gameObject.SetActive(false);
					break;
				
				case AwardFactory.AwardType.ModuleBlueprintAward:
					this.blueprintContainer.SetActive(true);
					ModuleData moduleItem = GameDataGlobal.find<ModuleData>(rewardItem.rewardPrefabName);
					this.blueprintLabel.text = Localize.GetText(moduleItem.getTranslationKey("displayName"), moduleItem.displayName);
					this.blueprintIcon.sprite = moduleItem.icon;
					break;

				case AwardFactory.AwardType.ShipAward:
					this.shipContainer.SetActive(true);
					// Ship awards take their prefab name from the ship preset, not from
					// rewardPrefabName.
					ShipData shipItem = GameDataGlobal.find<ShipData>(rewardItem.shipPresetData.shipPrefabName);
					this.shipLabel.text = Localize.GetText(shipItem.getTranslationKey("displayName"), shipItem.displayName);
					this.shipIcon.sprite = shipItem.renderedSprite;
					break;
				
				case AwardFactory.AwardType.ResourceAward:
					this.resourcesContainer.SetActive(true);
					// The value is printed as is, with no plus sign or other formatting.
					this.resourcesLabel.text = rewardItem.value.ToString();
					break;

				case AwardFactory.AwardType.ResearchAward:
					this.researchContainer.SetActive(true);
					this.researchLabel.text = rewardItem.value.ToString();
					break;
				
				case AwardFactory.AwardType.ProtomatterAward:
					this.protomatterContainer.SetActive(true);
					this.protomatterLabel.text = rewardItem.value.ToString();
					break;
			}
		}
	}
}
