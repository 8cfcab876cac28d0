/*
 * Lists the mission rewards flagged showRewardBefore, one clone of the inactive template per
 * flagged reward, after destroying the clones made by the previous call. If no reward is flagged,
 * the panel hides and nothing is rebuilt. For example, three rewards with one flagged give one
 * item.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using Core.Common.DropAwards;
	using UnityEngine;

	public class MissionRewardInfo : MonoBehaviour
	{
		public GameObject rewardItemTemplate;
		
		private List<RewardItemInfo> createdItems = new List<RewardItemInfo>();
		
		public void init(MissionData missionData)
		{
			rewardItemTemplate.SetActive(false);
			if (missionData.rewards.Count(x => x.showRewardBefore) > 0)
			{
				for (int i = 0; i < createdItems.Count; i++)
				{
					Destroy(createdItems[i].gameObject);
				}
				
				createdItems.Clear();

				for (int i = 0; i < missionData.rewards.Count; i++)
				{
					if (missionData.rewards[i].showRewardBefore)
					{
						RewardItemInfo j = UIController.createFromTemplate<RewardItemInfo>(rewardItemTemplate);
						j.transform.SetParent(rewardItemTemplate.transform.parent, false);
						j.init(missionData.rewards[i]);
						createdItems.Add(j);
					}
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
