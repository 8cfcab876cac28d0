/*
 * Fills a campaign pop-up modal from a script command's parameters. The title, body and button
 * label go through localisation keyed by the command's translation key, and a banner and a voice
 * clip are loaded from the campaign package when they are named. The message action type decides
 * which of the continue, quit and quit-with-credits buttons show. init must run first, since every
 * lookup goes through the campaign it stores.
 */
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.DFScript.Campaigns.Commands;
using JALNERO.Core.Events.Args;
using JALNERO.UI.Buttons;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALNERO.Core.CampaignManager.UI.Modals
{
    public class PopUpMessageController : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI bodyText;
        public Image bannerImage;
        public ConfigurableButton continueButton;
        public ConfigurableButton loadButton;
        public ConfigurableButton quitButton;
        public ConfigurableButton quitWithCreditsButton;

        /// <summary>
        /// Set by init; createHydratedMessage reads its data and package.
        /// </summary>
        public DFScript.Campaigns.Campaign campaign;

        public void init(CampaignPopUpMessageArgs modalDataObject)
        {
            campaign = modalDataObject.campaign;
            createHydratedMessage(modalDataObject.campaignPopUpMessageData);
        }

        public void createHydratedMessage(DFScriptController.CommandData commandData)
        {
            // Enum.Parse throws if messageActionType is missing or is not a member name, and then
            // no message is built.
            CampaignPopUpMessageActionType actionType = (CampaignPopUpMessageActionType)Enum.Parse(typeof(CampaignPopUpMessageActionType), commandData.parameterData.getValue("messageActionType"));

            // A blank or whitespace-only title hides the title text instead of showing an empty
            // line.
            if (commandData.parameterData.getValue("title").Trim() != "")
            {
                titleText.gameObject.SetActive(true);
                titleText.text = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/title", commandData.parameterData.getValue("title"));
            }
            else
            {
                titleText.gameObject.SetActive(false);
            }
            // Localisation keys follow the pattern of the command translation key plus /params/
            // plus the parameter name, with the raw parameter value passed as the second argument.
            bodyText.text = Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/bodyText", commandData.parameterData.getValue("bodyText"));

            //Load banner image
            Sprite bannerSprite = null;
            // The ?? guards a missing parameter, and a name that loads no sprite leaves the banner
            // image unchanged.
            if ((commandData.parameterData.getValue("messageBanner") ?? "").Trim() != "")
            {
                bannerSprite = campaign.campaignPackage.loadAsset<Sprite>(commandData.parameterData.getValue("messageBanner"));
            }
            if (bannerSprite != null)
            {
                bannerImage.sprite = bannerSprite;
            }

            //Load voice over audioclip
            if ((commandData.parameterData.getValue("messageAudioFile") ?? "").Trim() != "")
            {
                campaign.campaignPackage.loadAsset<AudioClip>(commandData.parameterData.getValue("messageAudioFile"));
            }

            // Action types other than Continue and EndCampaign leave the three action buttons as
            // they were.
            if (actionType == CampaignPopUpMessageActionType.Continue)
            {
                continueButton.setText(Localize.GetText(campaign.campaignData.getCommandTranslationKey(commandData.refName) + "/params/messageActionType", commandData.parameterData.getValue("messageActionType")));
                continueButton.gameObject.SetActive(true);
                quitButton.gameObject.SetActive(false);
                quitWithCreditsButton.gameObject.SetActive(false);
            }
            else if (actionType == CampaignPopUpMessageActionType.EndCampaign)
            {
                continueButton.gameObject.SetActive(false);
                bool showCredits;
                // A showCredits value of true shows only the credits quit button and false shows
                // only the plain one; an unparsable value falls back to the plain quit button.
                if(bool.TryParse(commandData.parameterData.getValue("showCredits"), out showCredits))
                {
                    quitButton.gameObject.SetActive(!showCredits);
                    quitWithCreditsButton.gameObject.SetActive(showCredits);
                }
                else
                {
                    quitButton.gameObject.SetActive(true);
                    quitWithCreditsButton.gameObject.SetActive(false);
                }
            }

            bool showLoad = false;
            // The load button does not depend on the action type and shows only when
            // showLoadButton parses as true.
            if (bool.TryParse(commandData.parameterData.getValue("showLoadButton"), out showLoad))
            {
                loadButton.gameObject.SetActive(showLoad);
            }
            else
            {
                loadButton.gameObject.SetActive(false);
            }
        }
    }
}
