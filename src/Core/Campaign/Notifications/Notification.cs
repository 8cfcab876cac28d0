/*
 * Holds one campaign notification: its type, faction, star system, optional mission and battle
 * report, the turn it was made on, and its localized title and description. The first constructor
 * builds it from live game objects and fills the text from the Strategic string table. The second
 * restores it from saved NotificationData and reuses the stored text. Both constructors end in
 * postCreate, which fires the new-notification event and registers the notification with the
 * state's controller, so creating one is enough to publish it. getData turns it back into
 * NotificationData, and setBinned takes it out of the controller.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;
using JALNERO.Core.Data;
using JALNERO.Core.Database;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.GameState.Stock.Shipyards;
using static JALNERO.Core.Data.GameState.StateData;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Starmap;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.UI.CampaignManager;
using JALNERO.Core.Data.Ship;

namespace JALNERO.Core.Campaign.Notifications
{
    /// <summary>
    /// The actual notification entity. Handled separately.
    /// </summary>
	public class Notification
    {
        public NotificationController.NotificationType notificationType;
        public StarSystem location;
        public BattleReport battleReport;
        public MissionData missionData;
        public Faction faction;
        public int turnCreated;
        /// <summary>
        /// Set from unscaled time at creation; this class neither reads it nor saves it in getData.
        /// </summary>
        protected float createdAt;
        public NotificationTimer timer;
        public bool read;
        public bool binned;
        State state;
        public string outputTitle = "";
        public string outputDesc = "";
        /// <summary>
        /// Shared by every notification and created on the first lookup made after localization has
        /// finished initialising.
        /// </summary>
        static LocalizedStringTable StrategicStrings;

        public Notification(Faction f, StarSystem location, NotificationController.NotificationType notificationType, State state, BattleReport battleReport = null, System.Object data=null)
        {
            this.state = state;
            faction = f;

            this.location = location;
            this.notificationType = notificationType;
            this.battleReport = battleReport;
            createdAt = Time.unscaledTime;

            // Mission data comes from the location's current mission, if it has one; a null
            // location skips this.
            if(location!=null && location.mission!=null)
            {
                missionData = location.mission.missionData;
            }
            // initText runs before postCreate, so the title and description are already filled in
            // when the new-notification event carries this object.
            turnCreated = state.turn;
            initText(data);

            postCreate();
        }

        public Notification(NotificationData nd,State state)
        {
            this.state = state;

            // The faction is found by id and the location by reference name, the same keys getData
            // writes.
            faction = state.campaignPackage.factionData.getById(nd.factionId);
            location = state.starMap.findByRefName(nd.location);
            notificationType = nd.notificationType;
            // An empty reference name means the notification had no mission.
            if(nd.missionData!="")
            {
                missionData = state.campaignPackage.findMission(nd.missionData);
            }
            turnCreated = nd.turnCreated;
            // The saved text is reused as is rather than translated again, so it keeps whatever
            // language it was created in.
            outputTitle = nd.outputTitle;
            outputDesc = nd.outputDesc;
            // read, battleReport and timer are not restored, so a loaded notification starts
            // unread and without a report.
            binned = nd.binned;
            postCreate();
        }

        public void postCreate(){
            Service<SupervisorService>.GetInstance().events.FireNewNotification(this);
            state.notificationController.registerNotification(this);
        }

        public void onTimerComplete()
        {
        }

        public void cancelTimer()
        {
            // Asks the controller to drop this notification's timer.
            state.notificationController.removeTimer(timer);
        }

        public void markAsRead(bool silent = false)
        {
            read = true;
            // A silent call marks the notification read without raising the notification-action
            // event.
            if (!silent)
            {
                Service<SupervisorService>.GetInstance().events.FireNotificationAction(this);
            }
        }

        public void setBinned()
        {
            binned = true;
            // binned stays true, so getData still records it, while the controller stops tracking
            // this notification.
            state.notificationController.unregisterNotification(this);
        }

        /// <summary>
        /// Initialises notification text depending on type.
        /// </summary>
        /// <remarks>
        /// These should be handled elsewhere and then added to notification, just keeping like this for now.
        /// </remarks>
        private void initText(System.Object data)
        {
            string title = "";
            string desc = "";


            // UncontestedArrival and MissionArrival use the same texts, and Defend and Attack
            // share a title; None, and any type without a case, leaves both strings empty.
            switch (notificationType)
            {
                case NotificationController.NotificationType.UncontestedArrival:
                    
                        title = getTranslatedText("notificationFleetArrivedTitle");
                        desc = getTranslatedText("notificationFleetArrivedDesc");
                    break;
                case NotificationController.NotificationType.MissionArrival:
                    title = getTranslatedText("notificationFleetArrivedTitle");
                    desc = getTranslatedText("notificationFleetArrivedDesc");
                    break;
                case NotificationController.NotificationType.Defend:
                    title = getTranslatedText("notificationBattleTitle");
                    desc = getTranslatedText("notificationBattleDefendDesc");
                    break;
                case NotificationController.NotificationType.Attack:
                    title = getTranslatedText("notificationBattleTitle");
                    desc = getTranslatedText("notificationBattleAttackDesc");
                    break;
                case NotificationController.NotificationType.BattleReport:
                    title = getTranslatedText("notificationBattleReportTitle");
                    desc = getTranslatedText("notificationBattleReportDesc");
                    break;
                case NotificationController.NotificationType.ShipBuilt:
                    title = getTranslatedText("notificationShipBuiltTitle");
                    desc = getTranslatedText("notificationShipBuiltDesc");
                        break;
                case NotificationController.NotificationType.StationJoin:
                    title = getTranslatedText("notificationStationJoinTitle");
                    desc = getTranslatedText("notificationStationJoinDesc");
                        break;
                case NotificationController.NotificationType.LowPower:
                    title = getTranslatedText("notificationLowPowerTitle");
                    desc = getTranslatedText("notificationLowPowerDesc");
                        break;
                case NotificationController.NotificationType.ResearchComplete:
                        title = getTranslatedText("notificationResearchCompleteTitle");
                        desc = getTranslatedText("notificationResearchCompleteDesc");
                        break;
                case NotificationController.NotificationType.None:
                    title = desc = "";
                    break;
            }

            // This reads location.refName and location.name, so this constructor needs a non-null
            // location. For example, a title containing [SYSTEM_NAME] gets the text looked up
            // under the system's starmap key plus /displayName, with the plain name passed as the
            // second argument.
            string locationTranslationKey = state.campaignPackage.starmapData.getStarmapDataTranslationKey(location.refName)+"/displayName";

            title = title.Replace("[SYSTEM_NAME]", Localize.GetText(locationTranslationKey, this.location.name));
            desc = desc.Replace("[SYSTEM_NAME]", Localize.GetText(locationTranslationKey, this.location.name));

            if (data!=null)
            {
                // Only two kinds of extra data are used: a ShipStock fills [SHIP_TYPE] from its
                // ShipData display name, and an IGameDataTechUnlock fills [RESEARCH_ITEM];
                // anything else leaves those placeholders as they are.
                if (data is JALNERO.Core.GameState.Stock.ShipStock)
                {
                    ShipData shipData = ((JALNERO.Core.GameState.Stock.ShipStock)data).getGameData<ShipData>();
                    title = title.Replace("[SHIP_TYPE]", Localize.GetText(shipData.getTranslationKey("displayName"),shipData.displayName));
                    desc = desc.Replace("[SHIP_TYPE]", Localize.GetText(shipData.getTranslationKey("displayName"), shipData.displayName));
                }
                else if (data is IGameDataTechUnlock)
                {
                    IGameDataTechUnlock techUnlock = (IGameDataTechUnlock)data;
                    title = title.Replace("[RESEARCH_ITEM]", techUnlock.getDisplayName());
                    desc = desc.Replace("[RESEARCH_ITEM]", techUnlock.getDisplayName());
                }
            }

            outputTitle = title;
            outputDesc = desc;
        }

        public NotificationData getData()
        {
            NotificationData nd = new NotificationData();
            nd.notificationType = notificationType;
            if(this.location!=null)
            {
                // Locations are saved by reference name, which the loading constructor passes to
                // findByRefName.
                nd.location = this.location.GetData().refName;
            }
            if(this.missionData!=null)
            {
                nd.missionData = this.missionData.refName;
            }
            nd.outputTitle = this.outputTitle;
            nd.outputDesc = this.outputDesc;
            // faction is read without a null check, so a notification needs a faction to be saved.
            nd.factionId = this.faction.factionId;
            nd.turnCreated = this.turnCreated;
            nd.binned = binned;

            return nd;
        }

        public string getTranslatedText(string key)
        {
            // Before localization is ready, and when the key has no entry, the key itself is
            // returned; a title would then read notificationBattleTitle, and the [SYSTEM_NAME]
            // replacement finds nothing to change.
            if(!LocalizationSettings.InitializationOperation.IsDone)
            {
                Debug.Log("Localization not initialized yet");
                return key;
            }

            if(StrategicStrings==null)
            {
                StrategicStrings = new LocalizedStringTable("Strategic");
            }
            // GetTable() is called on every lookup; only the LocalizedStringTable object is
            // cached.
            StringTableEntry entry = StrategicStrings.GetTable().GetEntry(key);
            if (entry == null)
            {
                return key;
            }
            return entry.LocalizedValue;
        }
    }
}
