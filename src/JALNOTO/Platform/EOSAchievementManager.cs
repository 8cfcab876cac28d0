using System;
using System.Collections.Generic;

namespace JALNOTO.Platform
{
    /// <summary>
    /// Achievements and stats on Epic Online Services. Only made after an EOS login; signed out (as
    /// headless) it keeps nothing on the platform: unlocks and stats are dropped, and a refresh
    /// reports the (empty) definitions to the listeners.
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
            return 0;
        }

        public void UnlockAchievementManually(string achievementId)
        {
        }

        public void AddStat(string statName, int amount)
        {
        }
    }
}
