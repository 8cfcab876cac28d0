/*
 * Holds campaign, star system and mission strings and a runMission flag.
 */
using UnityEngine;

namespace JALNERO.Editors.Unity.Mission {
    public class MissionDataHolder : MonoBehaviour {
        public string campaignData;
        public string starSystemData;
        public string missionData;
        public bool runMission;
    }
}
