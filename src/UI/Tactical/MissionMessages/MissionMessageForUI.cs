/*
 * Turns one mission script command into a MissionMessage that the tactical UI can show, and works
 * out the title and portrait that go with it. The constructor branches on the command name. A
 * "TutorialMessage" command is read into a TutorialMessage and then copied into a MissionMessage,
 * while every other command is read straight into a MissionMessage. getTitle and getSprite
 * dispatch on the message's source and portrait settings. For FindShip sources they read
 * sourceFilter as colon-separated segments, either "find:<faction id>:<WeightClass name>" or
 * "special:<name>". find stores the first ship it locates in foundShip, so the stock scan is
 * skipped on later calls.
 */
using System.Collections;
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Missions.Commands;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;
using Faction = JALNERO.Core.Data.Faction;
using ShipData = JALNERO.Core.Data.Ship.ShipData;

namespace JALNERO.UI.Tactical.MissionMessages
{
    public class MissionMessageForUI
    {
        public Mission mission;
        public DFScriptController.CommandData cd;
        /// <summary>
        /// Set by both constructor branches, so getTitle and getSprite can read it without a null
        /// check.
        /// </summary>
        public MissionMessage mm;
        /// <summary>
        /// Assigned only for tutorial commands and null for every other command.
        /// </summary>
        public TutorialMessage tm;
        /// <summary>
        /// Seconds to keep the message up: the clip length plus one, so a 4.5 s clip gives 5.5. It
        /// stays 0 when no audio clip was loaded.
        /// </summary>
        public float showDuration = 0;
        /// <summary>
        /// Cache for find(). While it is null, each call to find() scans the stock again.
        /// </summary>
        private ShipStock foundShip = null;

        public MissionMessageForUI (Mission mission, DFScriptController.CommandData cd)
        {
            this.mission = mission;
            this.cd = cd;

            // The command name decides which parameter layout is read.
            if (cd.command == "TutorialMessage")
            {
                tm = createHydratedTutorialMessage(cd);
                // The manager reads every message as a mission message; a tutorial one is marked
                // by its source filter.
                mm = new MissionMessage { sourceFilter = "TutorialMessage", messageText = tm.messageText, messageAudioFile = tm.messageAudioFile,
                    relatesToTrigger = tm.relatesToTrigger, showButton = tm.showButton, buttonText = tm.buttonText, controlHint = "" };
                if (tm.messageAudioFile != null)
                {
                    showDuration = tm.messageAudioFile.length + 1;
                }
            }
            else
            {
                mm = createHydratedMissionMessage(cd);
                if (mm.messageAudioFile != null)
                {
                    showDuration = mm.messageAudioFile.length + 1;
                }
            }
        }

        /// <summary>
        /// Precedence is custom name first, then a name taken from the source, and otherwise an
        /// empty string.
        /// </summary>
        public string getTitle()
        {
            if (mm.useCustomName)
            {
                return mm.customName;
            }

            switch (mm.sourceType)
            {
                case MissionMessageSource.ItemGroup:
                    if (mm.itemGroup != null)
                    {
                        // An item group with an empty displayName falls back to its raw refName,
                        // which is not localized.
                        if (mm.itemGroup.displayName != "")
                        {
                            // The lookup key is the item group's translation key plus
                            // "/displayName", and the unlocalized displayName is the fallback
                            // text.
                            return Localize.GetText(mission.missionData.getMissionItemGroupTranslationKey(mm.itemGroup.refName) + "/displayName", mm.itemGroup.displayName);
                        }
                        else
                        {
                            return mm.itemGroup.refName;
                        }
                    }
                    break;
                // A FindShip filter with neither a "find" nor a "special" prefix, or a find that
                // matches no ship, ends with the empty title.
                case MissionMessageSource.FindShip:
                    if (isFind())
                    {
                        ShipStock ss = find();
                        if (ss != null)
                        {
                            ShipData sd = ss.getGameData<ShipData>();
                            return Localize.GetText(sd.getTranslationKey(nameof(sd.displayName)), sd.displayName);
                        }
                    }
                    else if (isSpecial())
                    {
                        return getSpecialTitle();
                    }
                    break;
            }
            return "";
        }

        public Sprite getSprite()
        {
            // UseSource takes the portrait from the message source, and SelectPortrait returns the
            // sprite loaded from the parameters. Any other case, or a source with no usable ship,
            // returns null.
            switch (mm.portraitSource)
            {
                case MissionMessagePortraitSource.UseSource:
                    switch (mm.sourceType)
                    {
                        case MissionMessageSource.ItemGroup:

                            // The dictionary indexer needs the group's refName to be present in
                            // missionItemGroups. The portrait is the rendered sprite of the
                            // group's first created ship, and a group with no ships yet falls
                            // through to null.
                            if (mm.itemGroup != null && mission.missionItemGroups[mm.itemGroup.refName].createdShips.Count > 0)
                            {
                                return mission.missionItemGroups[mm.itemGroup.refName].createdShips[0].getGameData<ShipData>().renderedSprite;
                            }
                            break;
                        case MissionMessageSource.FindShip:
                            if (isFind())
                            {
                                ShipStock ss = find();
                                if (ss != null)
                                {
                                    return ss.getGameData<ShipData>().renderedSprite;
                                }
                            }
                            else if (isSpecial())
                            {
                                return getSpecialSprite();
                            }
                            break;
                    }
                    break;
                case MissionMessagePortraitSource.SelectPortrait:
                    return mm.messagePortrait;
            }
            return null;
        }

        public bool isFind()
        {
            // Only the first colon segment is compared, so "find:3:Heavy" is true. An empty filter
            // splits to a single empty segment, so the result is false.
            string[] parts = mm.sourceFilter.Split(':');
            if (parts[0] == "find")
            {
                return true;
            }
            return false;
        }

        public bool isSpecial()
        {
            string[] parts = mm.sourceFilter.Split(':');
            if (parts[0] == "special")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The filter must have at least three segments. The second is a faction id as an integer
        /// and the third an exact WeightClass name, and Enum.Parse throws on an unknown name. The
        /// loop does not stop at a match, so when several ships qualify the last one in stock order
        /// is kept.
        /// </summary>
        public ShipStock find()
        {

            if (foundShip == null)
            {
                string[] parts = mm.sourceFilter.Split(':');
                WeightClass weight = (WeightClass)System.Enum.Parse(typeof(WeightClass), parts[2]);
                Faction faction = Service<SupervisorService>.GetInstance().match.state.campaignPackage.factionData.getById(int.Parse(parts[1]));

                // Only ships active at the mission's location are candidates.
                IList<ShipStock> ss = ShipStock.getStock(mission.location.activeShips);
                for (int i = 0; i < ss.Count; ++i)
                {
                    if (ss[i].getFaction() == faction && ss[i].getGameData<ShipData>().weightClass == weight)
                    {
                        foundShip = ss[i];
                    }
                }
            }
            return foundShip;
        }

        public Sprite getSpecialSprite()
        {
            string[] parts = mm.sourceFilter.Split(':');
            // The second segment is compared case-insensitively, so "special:FleetCommand" gets
            // the fleet command icon and any other name gets null.
            if (parts[1].ToLower() == "fleetcommand")
            {
                return Service<IconService>.GetInstance().getFleetCommandMessageIcon();
            }
            return null;
        }

        public string getSpecialTitle()
        {
            string[] parts = mm.sourceFilter.Split(':');
            // Same segment test as getSpecialSprite. Any name other than fleetcommand yields
            // "Unknown".
            if (parts[1].ToLower() == "fleetcommand")
            {
                return "Fleet Command";
            }
            return "Unknown";
        }

        /// <summary>
        /// Reads one of three parameter layouts. "MissionMessageLegacy" gives an item group source.
        /// "MissionMessageLegacyCustom" gives a FindShip source whose filter comes from the
        /// "messageSource" parameter. Any other command reads every field from a named parameter.
        /// Text fields are localized under the command's translation key plus "/params/" plus the
        /// field name, with the raw parameter value as fallback.
        /// </summary>
        public MissionMessage createHydratedMissionMessage(DFScriptController.CommandData commandData)
        {
            MissionMessage missionMessage = new MissionMessage();

            if (commandData.command == "MissionMessageLegacy")
            {

                missionMessage.sourceType = MissionMessageSource.ItemGroup;
                // The item group is matched by refName. With no match, itemGroup stays unassigned;
                // with duplicate names, the last match wins.
                for (int i = 0; i < mission.missionData.itemGroups.Count; ++i)
                {
                    if (commandData.parameterData.getValue("itemGroup") == mission.missionData.itemGroups[i].refName)
                    {
                        missionMessage.itemGroup = mission.missionData.itemGroups[i];
                    }
                }
                missionMessage.sourceFilter = "";
                missionMessage.useCustomName = false;
                missionMessage.customName = "";
                missionMessage.portraitSource = MissionMessagePortraitSource.UseSource;
                missionMessage.messageText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(missionMessage.messageText), commandData.parameterData.getValue(nameof(missionMessage.messageText)));

                // The audio clip is read only when the command carries more than two parameters.
                if (commandData.parameterData.parameters.Count > 2)
                {
                    missionMessage.messageAudioFile = mission.loadAsset<AudioClip>(commandData.parameterData.getValue(nameof(missionMessage.messageAudioFile)));
                }
            }
            else if (commandData.command == "MissionMessageLegacyCustom")
            {

                missionMessage.sourceType = MissionMessageSource.FindShip;
                missionMessage.itemGroup = null;
                missionMessage.sourceFilter = commandData.parameterData.getValue("messageSource");
                missionMessage.useCustomName = false;
                missionMessage.customName = "";
                missionMessage.portraitSource = MissionMessagePortraitSource.UseSource;
                missionMessage.messageText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(missionMessage.messageText), commandData.parameterData.getValue(nameof(missionMessage.messageText)));

                if (commandData.parameterData.parameters.Count > 2)
                {
                    missionMessage.messageAudioFile = mission.loadAsset<AudioClip>(commandData.parameterData.getValue(nameof(missionMessage.messageAudioFile)));
                }
            }
            else
            {
                // sourceType and portraitSource must be exact enum names, and useCustomName must
                // parse with bool.Parse. Each of these throws on a bad value.
                missionMessage.sourceType = (MissionMessageSource)System.Enum.Parse(typeof(MissionMessageSource), commandData.parameterData.getValue(nameof(missionMessage.sourceType)));
                for (int i = 0; i < mission.missionData.itemGroups.Count; ++i)
                {
                    if (commandData.parameterData.getValue("itemGroup") == mission.missionData.itemGroups[i].refName)
                    {
                        missionMessage.itemGroup = mission.missionData.itemGroups[i];
                    }
                }
                missionMessage.sourceFilter = commandData.parameterData.getValue(nameof(missionMessage.sourceFilter));
                missionMessage.useCustomName = bool.Parse(commandData.parameterData.getValue(nameof(missionMessage.useCustomName)));
                missionMessage.customName = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(missionMessage.customName), commandData.parameterData.getValue(nameof(missionMessage.customName)));

                missionMessage.portraitSource = (MissionMessagePortraitSource)System.Enum.Parse(typeof(MissionMessagePortraitSource), commandData.parameterData.getValue(nameof(missionMessage.portraitSource)));
                missionMessage.messagePortrait = mission.loadAsset<Sprite>(commandData.parameterData.getValue(nameof(missionMessage.messagePortrait)));
                missionMessage.messageText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(missionMessage.messageText), commandData.parameterData.getValue(nameof(missionMessage.messageText)));
                missionMessage.messageAudioFile = mission.loadAsset<AudioClip>(commandData.parameterData.getValue(nameof(missionMessage.messageAudioFile)));
                // The trigger is matched by refName, the last match wins, and with no match the
                // field is left unassigned.
                for (int i = 0; i < mission.missionData.triggers.Count; ++i)
                {
                    if (commandData.parameterData.getValue("relatesToTrigger") == mission.missionData.triggers[i].refName)
                    {
                        missionMessage.relatesToTrigger = mission.missionData.triggers[i];
                    }
                }

                bool showButton;
                // TryParse makes a missing or malformed value mean false instead of throwing,
                // unlike useCustomName above.
                if (!bool.TryParse(commandData.parameterData.getValue(nameof(missionMessage.showButton)), out showButton))
                {
                    showButton = false;
                }
                missionMessage.showButton = showButton;

                missionMessage.buttonText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(missionMessage.buttonText), commandData.parameterData.getValue(nameof(missionMessage.buttonText)));

                bool closeOnButtonPress;
                if (!bool.TryParse(commandData.parameterData.getValue(nameof(missionMessage.closeOnButtonPress)), out closeOnButtonPress))
                {
                    closeOnButtonPress = false;
                }
                missionMessage.closeOnButtonPress = closeOnButtonPress;

                missionMessage.controlHint = commandData.parameterData.getValue(nameof(missionMessage.controlHint));
            }

            return missionMessage;
        }

        /// <summary>
        /// Uses the same translation key scheme as mission messages. The audio clip is read only
        /// when there is more than one parameter, and showButton falls back to false when it does
        /// not parse.
        /// </summary>
        public TutorialMessage createHydratedTutorialMessage(DFScriptController.CommandData commandData)
        {
            var tutorialMessage = new TutorialMessage();
            
            tutorialMessage.messageText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(tutorialMessage.messageText), commandData.parameterData.getValue(nameof(tutorialMessage.messageText)));

            if (commandData.parameterData.parameters.Count > 1)
            {
                tutorialMessage.messageAudioFile = mission.loadAsset<AudioClip>(commandData.parameterData.getValue(nameof(tutorialMessage.messageAudioFile)));
            }

            for (var i = 0; i < mission.missionData.triggers.Count; ++i)
            {
                if (commandData.parameterData.getValue("relatesToTrigger") == mission.missionData.triggers[i].refName)
                {
                    tutorialMessage.relatesToTrigger = mission.missionData.triggers[i];
                }
            }

            if (!bool.TryParse(commandData.parameterData.getValue(nameof(tutorialMessage.showButton)), out var showButton))
            {
                showButton = false; 
            }
            
            tutorialMessage.showButton = showButton;
            var buttonText = Localize.GetText(mission.missionData.getCommandTranslationKey(commandData.refName) + "/params/" + nameof(tutorialMessage.buttonText), commandData.parameterData.getValue(nameof(tutorialMessage.buttonText)));
            tutorialMessage.buttonText = buttonText;
         
            return tutorialMessage;
        }
    }
}
