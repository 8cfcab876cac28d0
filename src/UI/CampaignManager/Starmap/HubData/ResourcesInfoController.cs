/*
 * Shows a system's remaining unmined value and switches to the depleted container when that value
 * is zero or less.
 */
using TMPro;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	public class ResourcesInfoController : MonoBehaviour
	{
		public TextMeshProUGUI resourcesCount;
		public TextMeshProUGUI resourcesDepletedCount;
		public GameObject resourcesAvailableContainer;
		public GameObject resourcesDepletedContainer;
		
		public void init(Core.Starmap.StarSystem location)
		{
			float resources = location.GetUnminedValue();
			// Both labels get the value, so whichever container is active shows it; a value of 0
			// shows the depleted container reading "0".
			this.resourcesCount.text = location.GetUnminedValue().ToString();
			this.resourcesDepletedCount.text = location.GetUnminedValue().ToString();
			if (resources <= 0)
			{
				this.resourcesAvailableContainer.SetActive(false);
				this.resourcesDepletedContainer.SetActive(true);
			}
			else
			{
				this.resourcesAvailableContainer.SetActive(true);
				this.resourcesDepletedContainer.SetActive(false);
			}
		}
	}
}
