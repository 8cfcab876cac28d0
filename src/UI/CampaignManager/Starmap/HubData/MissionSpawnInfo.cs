/*
 * Shows the enemy deploy warning when the system's ship generator exists and is active, filling
 * the localized string with the number of turns until the next spawn; otherwise it hides itself.
 */
using JALNERO.Core.Starmap;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using TMPro;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	public class MissionSpawnInfo : MonoBehaviour
	{
		public TextMeshProUGUI shipGeneratorDescription;
		public LocalizedStringTable strategicStrings;

		public void init(StarSystem location)
		{
			if (location.shipGenerator != null && location.shipGenerator.isActive())
			{
				shipGeneratorDescription.text = string.Format(
					((StringTableEntry)(strategicStrings.GetTable()).GetEntry(
						"enemyDeployScheduleWarning")).LocalizedValue,
					location.shipGenerator.getTurnsUntilSpawn());
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	}
}
