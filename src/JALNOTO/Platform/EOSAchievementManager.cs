using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Stats;
using PlayEveryWare.EpicOnlineServices;
using System;
using System.Collections.Generic;

namespace JALNOTO.Platform
{
    /// <summary>
    /// Achievements and stats on Epic Online Services. Only made after an EOS login: unlocks and
    /// stats go to the platform's achievements and stats for the signed-in user, and a refresh
    /// tells the listeners the definitions may be read.
    /// </summary>
    public class EOSAchievementManager
    {
        private List<Action> dataUpdatedListeners = new List<Action>();

        public EOSAchievementManager()
        {
        }

        public void AddNotifyAchievementDataUpdated(Action callback)
        {
            if (callback != null && !dataUpdatedListeners.Contains(callback))
            {
                dataUpdatedListeners.Add(callback);
            }
        }

        public void RemoveNotifyAchievementDataUpdated(Action callback)
        {
            dataUpdatedListeners.Remove(callback);
        }

        public void RefreshData()
        {
            List<Action> listeners = new List<Action>(dataUpdatedListeners);
            for (int i = 0; i < listeners.Count; i++)
            {
                listeners[i]();
            }
        }

        public int GetAchievementDefinitionCount()
        {
            var options = new GetAchievementDefinitionCountOptions();
            return (int)GetEOSAchievementInterface().GetAchievementDefinitionCount(ref options);
        }

        public void UnlockAchievementManually(string achievementId)
        {
            var options = new UnlockAchievementsOptions
            {
                UserId = EOSManager.Instance.GetProductUserId(),
                AchievementIds = new string[] { achievementId }
            };
            GetEOSAchievementInterface().UnlockAchievements(ref options, null, null);
        }

        /// <summary>
        /// Ingests the amount into the named stat of the signed-in user.
        /// </summary>
        public void AddStat(string statName, int amount)
        {
            var localUserId = EOSManager.Instance.GetProductUserId();
            var options = new IngestStatOptions
            {
                LocalUserId = localUserId,
                TargetUserId = localUserId,
                Stats = new IngestData[] { new IngestData { StatName = statName, IngestAmount = amount } }
            };
            EOSManager.Instance.GetEOSPlatformInterface().GetStatsInterface().IngestStat(ref options, null, null);
        }

        private AchievementsInterface GetEOSAchievementInterface()
        {
            return EOSManager.Instance.GetEOSPlatformInterface().GetAchievementsInterface();
        }
    }
}
