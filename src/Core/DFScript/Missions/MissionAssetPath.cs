/*
 * Converts mission asset paths between campaign-relative form and full paths under the streaming
 * assets campaigns folder.
 */
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions
{
    public class MissionAssetPath
    {
        public static string ToRealPath(string missionAssetPath) {
            return GetCampaignPath() + "/" + missionAssetPath;
        }
        public static string FromRealPath(string realPath)
        {
            // Replace strips every occurrence of the campaign prefix, not just a leading one; a
            // path without it comes back unchanged.
            return realPath.Replace(GetCampaignPath() + "/", "");
        }
        public static string GetCampaignPath() {
            return Application.streamingAssetsPath + "/Data/campaigns";
        }
    }
}
