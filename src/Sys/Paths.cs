/*
 * Builds labelled root folders for data, saves, starmaps, campaigns and missions. Custom content
 * lives under persistentDataPath and stock content under streamingAssetsPath. Each label is a
 * dictionary key, and the custom entry is always present while the stock entry is added only when
 * includeStock is true. Keys within each method are distinct, so Dictionary.Add never sees a
 * duplicate.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core;

namespace JALNERO.Sys
{
    public class Paths
    {

        /// <summary>
        /// For example, with includeStock the result holds "Stock" pointing to streamingAssets/Data
        /// and "Custom" pointing to persistentData/customData.
        /// </summary>
        public Dictionary<string,string> getDataPaths(bool includeStock = false)
        {
            Dictionary<string, string> dataPaths = new Dictionary<string, string>();
            if (includeStock)
                dataPaths.Add("Stock",Application.streamingAssetsPath + "/Data");
            dataPaths.Add("Custom", Application.persistentDataPath + "/customData");
            return dataPaths;
        }

        public string getSavePath()
        {
            return Application.persistentDataPath + "/save";
        }

        /// <summary>
        /// Custom starmaps, campaigns and missions all resolve to the same customData/campaigns
        /// folder.
        /// </summary>
        public Dictionary<string, string> getStarmapPaths(bool includeStock = false)
        {
            Dictionary<string, string> starmapPaths = new Dictionary<string, string>();
            starmapPaths.Add("Custom starmaps", Application.persistentDataPath + "/customData/campaigns");
            if (includeStock)
                starmapPaths.Add("Built-in starmaps", Application.streamingAssetsPath + "/Data/campaigns");

            return starmapPaths;
        }
        public Dictionary<string, string> getCampaignPaths(bool includeStock = false)
        {
            Dictionary<string, string> campaignPaths = new Dictionary<string, string>();
            campaignPaths.Add("Custom campaigns", Application.persistentDataPath + "/customData/campaigns");
            if (includeStock)
                campaignPaths.Add("Stock campaigns", Application.streamingAssetsPath + campaignStockFragment);

            return campaignPaths;
        }

        /// <summary>
        /// Returns a relative path rather than an absolute one: "/StreamingAssets/Data/campaigns".
        /// </summary>
        public Dictionary<string, string> getRelativeStockCampaignPaths()
        {
            Dictionary<string, string> campaignPaths = new Dictionary<string, string>();
            campaignPaths.Add("Stock campaigns", "/StreamingAssets" + campaignStockFragment);

            return campaignPaths;
        }

        public Dictionary<string, string> getMissionPaths(bool includeStock = false)
        {
            Dictionary<string, string> missionPaths = new Dictionary<string, string>();
            missionPaths.Add("Custom missions", Application.persistentDataPath + "/customData/campaigns");
            if (includeStock)
                missionPaths.Add("Built-in missions", Application.streamingAssetsPath + campaignStockFragment);

            return missionPaths;
        }
        
        /// <summary>
        /// The field is public, static and writable. Changing it alters the stock paths from
        /// getCampaignPaths, getRelativeStockCampaignPaths and getMissionPaths.
        /// </summary>
        public static string campaignStockFragment = "/Data/campaigns";


	}
}
