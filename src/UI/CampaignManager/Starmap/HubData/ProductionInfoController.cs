/*
 * Shows the per-turn resources, protomatter and research a system gives the local player, and only
 * when that faction is among the system's owners. The totals come solely from the player's
 * outfitting station there, so without one all three read 0. Each value is formatted the same way:
 * a positive value gets a plus sign, zero shows plainly, and a negative value shows in red.
 */
namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.GameState;
	using Core.GameState.Stock;
	using Core.Starmap;
	using TMPro;
	using UnityEngine;

	public class ProductionInfoController : MonoBehaviour
	{
		public TextMeshProUGUI resourcesCount;
		public TextMeshProUGUI protomatterCount;
		public TextMeshProUGUI researchCount;
		
		public void init(FactionStates factionStates, StarSystem location)
		{
			if (location.GetOwners().Contains(factionStates.localPlayerFaction))
            {
                int resourcesProduced = 0;
                int protomatterProduced = 0;
                int researchProduced = 0;
				ShipStock mainStation = location.GetOutfittingStation(factionStates.localPlayerFaction);
                if (mainStation != null)
                {
                    // The extraction value is cast to int, which drops the fraction toward zero: a
                    // bonus of 3 plus an extraction of 2.7 gives 5.
                    resourcesProduced += mainStation.getResourceBonus() + (int)mainStation.GetResourceExtraction();
                    protomatterProduced += mainStation.getProtomatterBonus();
					researchProduced += mainStation.getResearchBonus();
                }
                if (resourcesProduced >= 0)
                {
                    // For example, 5 shows as "+5" and 0 shows as "0", both in white.
                    resourcesCount.text = resourcesProduced > 0 ? "+" + resourcesProduced.ToString() : resourcesProduced.ToString();
                    resourcesCount.color = Color.white;
                }
                else
                {
                    // A negative number already carries its minus sign, so -3 shows as "-3" in
                    // red.
                    resourcesCount.text = resourcesProduced.ToString();
                    resourcesCount.color = Color.red;
                }

                if (protomatterProduced >= 0)
                {
                    protomatterCount.text = protomatterProduced > 0 ? "+" + protomatterProduced.ToString() : protomatterProduced.ToString();
                    protomatterCount.color = Color.white;
                }
                else
                {
                    protomatterCount.text = protomatterProduced.ToString();
                    protomatterCount.color = Color.red;
                }

				if (researchProduced >= 0)
				{
					researchCount.text = researchProduced > 0 ? "+" + researchProduced.ToString() : researchProduced.ToString();
					researchCount.color = Color.white;
				}
				else
				{
					researchCount.text = researchProduced.ToString();
					researchCount.color = Color.red;
				}
				
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	}
}
