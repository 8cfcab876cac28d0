/*
 * Lists the tech entries a mission previews as recommended items, cloning an inactive template
 * once per level entry under the template's parent. Earlier clones are destroyed before
 * rebuilding, and the panel hides itself when the preview is empty.
 */
using System.Collections.Generic;
using JALNERO.Core.Data;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
	using UnityEngine;

	public class MissionRecommendationInfo : MonoBehaviour
	{
		public GameObject recommendedItemTemplate;
		
		private List<RecommendedItemInfo> createdItems = new List<RecommendedItemInfo>();

		public void init(MissionData missionData)
		{
			recommendedItemTemplate.SetActive(false);
			if (missionData.techInPreview.levelData.Count > 0)
			{
				for (int i = 0; i < createdItems.Count; i++)
				{
					Destroy(createdItems[i].gameObject);
				}
				
				createdItems.Clear();

				for (int i = 0; i < missionData.techInPreview.levelData.Count; i++)
				{
					RecommendedItemInfo j = UIController.createFromTemplate<RecommendedItemInfo>(recommendedItemTemplate);
					// Passing false keeps the clone's local layout values instead of its world
					// position.
					j.transform.SetParent(recommendedItemTemplate.transform.parent, false);
					j.init(missionData.techInPreview.levelData[i]);
					createdItems.Add(j);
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
