/*
 * Wraps one campaign script command so the tactical message panel can read a tutorial message or a
 * campaign message through a single object. The constructor checks the command name and fills only
 * one of tm or cm, reading each value from the command's parameters. Text is localized with keys
 * built from the command's translation key plus "/params/<name>", and sprites and audio are loaded
 * from the campaign package. A loaded audio clip sets showDuration to its length plus one second.
 * The title and sprite getters branch on the command again, and sender names shaped like
 * "special:<kind>" map to fixed titles and icons.
 */
using JALNERO.Core.DFScript.Campaigns;
using UnityEngine;
using static JALNERO.Core.Data.DFScript.DFScriptController;
using JALNERO.Core.DFScript.Campaigns.Commands;
using JALNERO.Core.Database.Localization;
using JALNERO.Core;

namespace JALNERO.UI.Tactical.CampaignMessages
{
    //needs to cope with Tutorial Message AND campaign message so straight objects are a bit too restrictive
    public class CampaignMessageForUI
    {

        public Campaign campaign;
        public CommandData cd;
        /// <summary>
        /// The constructor sets only one of cm and tm; the other stays null, so code must check
        /// cd.command before reading either.
        /// </summary>
        public CampaignMessage cm;
        public TutorialMessage tm;

        /// <summary>
        /// Seconds to show the message; stays zero when no audio clip was loaded.
        /// </summary>
        public float showDuration;

        public CampaignMessageForUI(Campaign campaign, CommandData cd)
        {
            this.campaign = campaign;
            this.cd = cd;
            // Any command other than "TutorialMessage" is built as a campaign message, so the
            // command strings tested in the getters must match the script's names exactly.
            if (cd.command == "TutorialMessage")
            {
                tm = createHydratedTutorialMessage(cd);
                if (tm.messageAudioFile != null)
                {
                    // A 4.5 second clip gives a showDuration of 5.5.
                    showDuration = tm.messageAudioFile.length + 1;
                }
            }
            else
            {
                cm = createHydratedCampaignMessage(cd);
                if (cm.messageAudioFile != null)
                {
                    showDuration = cm.messageAudioFile.length + 1;
                }
            }
        }

        public string getTitle()
        {
            // The special check runs first, so a special sender's fixed title replaces the raw
            // senderName.
            if (isSpecial() == true)
            {
                return getSpecialTitle();
            }
            else
            {
                if (cd.command == "TutorialMessage")
                {
                    // Tutorial messages have no sender, so they get an empty title.
                    return "";
                }
                return cm.senderName;
            }
        }

        public Sprite getSprite()
        {
            if (isSpecial() == true)
            {
                return getSpecialSprite();
            }
            else
            {
                if (cd.command == "TutorialMessage")
                {
                    return null;
                }
                return cm.messagePortrait;
            }
        }

        public bool isSpecial()
        {
            // The && short-circuits, so cm is never read for tutorial commands, where it is null.
            // "special:fleetcommand" splits into "special" and "fleetcommand", which gives true; a
            // name with no colon splits into one part and gives false unless that part is
            // "special".
            if (cd.command == "CampaignMessage" && cm.senderName.Split(':')[0] == "special")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Sprite getSpecialSprite()
        {
            if (cd.command == "CampaignMessage") {
                // The part after the first colon is lowercased before comparing, so
                // "special:FleetCommand" also matches; any other kind gets no icon.
                if (cm.senderName.Split(':')[1].ToLower() == "fleetcommand")
                {
                    return IconService.GetInstance().getFleetCommandMessageIcon();
                }
            }
            return null;
        }

        public string getSpecialTitle()
        {
            if (cd.command == "CampaignMessage")
            {
                if (cm.senderName.Split(':')[1].ToLower() == "fleetcommand")
                {
                    return "Fleet Command";
                }
                // A special sender of any other kind gets this generic title.
                return "Unknown";
            }
            // Non-campaign commands have no special title.
            return "";
        }

        public CampaignMessage createHydratedCampaignMessage(CommandData commandData)
        {
            CampaignMessage r = new CampaignMessage();
            // With a translation key "k" the lookup key becomes "k/params/senderName"; the raw
            // parameter value is passed as the second argument.
            r.senderName = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/senderName", commandData.parameterData.getValue("senderName"));
            // Enum.Parse throws when the parameter does not name a CampaignMessagePortraitSource
            // member, so the script value must match an enum name.
            r.portraitSource = (CampaignMessagePortraitSource)System.Enum.Parse(typeof(CampaignMessagePortraitSource), commandData.parameterData.getValue("portraitSource"));
            r.messagePortrait = campaign.campaignPackage.loadAsset<Sprite>(commandData.parameterData.getValue("messagePortrait"));
            r.messageText = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/messageText", commandData.parameterData.getValue("messageText"));
            r.messageAudioFile = campaign.campaignPackage.loadAsset<AudioClip>(commandData.parameterData.getValue("messageAudioFile"));
            // Linear scan by refName. If several triggers share the name, the last one wins; with
            // no match, relatesToTrigger is left unset.
            for (int i = 0; i < campaign.campaignData.triggers.Count; i++)
            {
                if (commandData.parameterData.getValue("relatesToTrigger") == campaign.campaignData.triggers[i].refName)
                {
                    r.relatesToTrigger = campaign.campaignData.triggers[i];
                }
            }

            bool showButton;
            // Only strings bool.TryParse accepts ("true" or "false", in any case) can show the
            // button; a missing or malformed value means false.
            if(!bool.TryParse(commandData.parameterData.getValue("showButton"), out showButton))
            {
                showButton = false;
            }
            r.showButton = showButton;
            r.buttonText = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/buttonText", commandData.parameterData.getValue("buttonText"));
            bool closeOnButtonPress;
            // The same rule applies here: anything unparsable leaves the message open on button
            // press.
            if(!bool.TryParse(commandData.parameterData.getValue("closeOnButtonPress"), out closeOnButtonPress))
            {
                closeOnButtonPress = false;
            }
            r.closeOnButtonPress = closeOnButtonPress;
            return r;
        }

        /// <summary>
        /// Builds a tutorial message from the same parameter names as a campaign message, without
        /// sender or portrait.
        /// </summary>
        public TutorialMessage createHydratedTutorialMessage(CommandData commandData)
        {
            TutorialMessage r = new TutorialMessage();
            r.messageText = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/messageText", commandData.parameterData.getValue("messageText"));
            // Audio is only loaded when the command carries more than one parameter; otherwise
            // messageAudioFile stays null and showDuration stays zero.
            if (commandData.parameterData.parameters.Count > 1)
            {
                r.messageAudioFile = campaign.campaignPackage.loadAsset<AudioClip>(commandData.parameterData.getValue("messageAudioFile"));
            }
            for (int i = 0; i < campaign.campaignData.triggers.Count; i++)
            {
                if (commandData.parameterData.getValue("relatesToTrigger") == campaign.campaignData.triggers[i].refName)
                {
                    r.relatesToTrigger = campaign.campaignData.triggers[i];
                }
            }

            bool showButton;
            if (!bool.TryParse(commandData.parameterData.getValue("showButton"), out showButton))
            {
                showButton = false;
            }
            r.showButton = showButton;
            r.buttonText = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/buttonText", commandData.parameterData.getValue("buttonText"));
            bool closeOnButtonPress;
            if (!bool.TryParse(commandData.parameterData.getValue("closeOnButtonPress"), out closeOnButtonPress))
            {
                closeOnButtonPress = false;
            }
            r.closeOnButtonPress = closeOnButtonPress;
            return r;
        }
    }
}
