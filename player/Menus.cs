using System.Collections.Generic;
using Assets.Script.Fleet.UI.SystemMenus;
using JALNERO.Menu;
using JALNERO.UI.Animation;
using JALNERO.UI.Buttons;
using JALNERO.UI.SystemMenus;
using JALNERO.UI.SystemMenus.CustomCampaigns;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the title menu and the credits scenes hold beyond their root behaviours: the screens
    /// the menu opens start hidden, the options' controls and the lists' buttons call their
    /// handlers, and the credits have their lines and pairs and a way back.
    /// </summary>
    public static class Menus
    {
        /// <summary>The first scene: the Steam client is a top object, as it keeps itself across scenes.</summary>
        public static void splash(GameObject camera)
        {
            camera.transform.parent.Find("SteamGameClient").SetParent(null, false);
        }

        /// <summary>
        /// mainMenu: the options screen (with the rebinding window and the controls list's
        /// templates) and the campaign list start hidden; the menu opens them.
        /// </summary>
        public static void mainMenu(GameObject camera)
        {
            GameObject root = camera.transform.parent.gameObject;
            GameObject options = root.transform.Find("OptionsController").gameObject;
            options.SetActive(false);
            root.GetComponentInChildren<TitleMenu>(true).optionsScreen = options;
            GameObject binding = root.transform.Find("BindingController").gameObject;
            binding.transform.SetParent(options.transform, false);
            binding.SetActive(false);
            root.transform.Find("CustomCampaignListController").gameObject.SetActive(false);
            // The strategic string table, where LocaleInit finds the name of new fleets.
            root.GetComponentInChildren<LocaleInit>(true).strategicStrings = new LocalizedStringTable("Strategic");
            LocalizationSettings.StringDatabase.GetTable("Strategic", LocalizationSettings.AvailableLocales.GetLocale("en-GB")).AddEntry("newFleet", "New fleet");
            LocalizationSettings.StringDatabase.GetTable("Strategic", LocalizationSettings.AvailableLocales.GetLocale("fr-FR")).AddEntry("newFleet", "Nouvelle flotte");

            OptionsController o = options.GetComponent<OptionsController>();
            o.bindingItemTemplate = Wiring.add<BindingItem>("bindingItemTemplate", options, false).gameObject;
            o.bindingCategoryTemplate = Wiring.add<Text>("bindingCategoryTemplate", options, false).gameObject;
            Wiring.fill(root);
            // The rows' buttons: a controls row's two slots, a campaign row, and the campaign list's start and cancel.
            BindingItem bindingRow = o.bindingItemTemplate.GetComponent<BindingItem>();
            rowButton(bindingRow.binding1.gameObject, 1);
            rowButton(bindingRow.binding2.gameObject, 2);
            CustomCampaignListController campaigns = root.GetComponentInChildren<CustomCampaignListController>(true);
            rowButton(campaigns.stockCampaignItemTemplate.gameObject, 0);
            campaigns.startButton.onClick.AddPersistentListener(campaigns.startClicked);
            // The list's cancel, which Escape presses as in the credits.
            Button cancel = Wiring.add<Button>("cancelButton", campaigns.gameObject);
            cancel.onClick.AddPersistentListener(campaigns.cancelClicked);
            escapePresses(cancel);

            o.resolutionDropDown.onValueChanged.AddListener(o.resolutionSelected);
            o.qualityPresetDropDown.onValueChanged.AddListener(o.qualityPresetChange);
            o.vSyncDropDown.onValueChanged.AddListener(o.vSyncChange);
            o.textureResolutionDropDown.onValueChanged.AddListener(o.textureResolutionChange);
            o.antiAliasingDropDown.onValueChanged.AddListener(o.antiAliasingChange);
            o.shadowModeDropDown.onValueChanged.AddListener(o.shadowChange);
            o.shadowResolutionDropDown.onValueChanged.AddListener(o.shadowResolutionChange);
            o.languagesDropDown.onValueChanged.AddListener(o.languageSelected);
            o.fullScreenToggle.onValueChanged.AddListener(o.fullScreenChange);
            o.motionBlurToggle.onValueChanged.AddListener(o.motionBlurChange);
            o.bloomToggle.onValueChanged.AddListener(o.bloomChange);
            o.iconOverlayToggle.onValueChanged.AddListener(o.iconOverlayChange);
            o.starmapEdgeScrollToggle.onValueChanged.AddListener(o.starmapEdgeScrollChange);
            o.overallVolumeSlider.onValueChanged.AddListener(o.overallVolumeChange);
            o.soundFXVolumeSlider.onValueChanged.AddListener(o.sfxVolumeChange);
            o.messageVoiceVolumeSlider.onValueChanged.AddListener(o.messageVoiceVolumeChange);
            o.unitVoiceVolumeSlider.onValueChanged.AddListener(o.unitVoiceVolumeChange);
            o.musicVolumeSlider.onValueChanged.AddListener(o.musicVolumeChange);
            o.titleMusicVolumeSlider.onValueChanged.AddListener(o.titleMusicVolumeChange);
            o.ambientVolumeSlider.onValueChanged.AddListener(o.ambientVolumeChange);
            o.uiVolumeSlider.onValueChanged.AddListener(o.uiVolumeChange);
        }

        /// <summary>Escape presses the button, through the key map's only Escape action (ClosePhotoMode).</summary>
        static void escapePresses(Button button)
        {
            ShortcutDisplayer escape = Wiring.add<ShortcutDisplayer>("shortcut", button.gameObject);
            escape.shortcut = "ClosePhotoMode";
            escape.elementToForceClick = button.gameObject;
        }

        static void rowButton(GameObject template, int slot)
        {
            template.AddComponent<Button>();
            template.AddComponent<RowButton>().slot = slot;
        }

        /// <summary>
        /// Scenes/credits: two printed lines (role, names) and the pairs they show, and the Back
        /// button (Escape presses it) that loads the title menu as the splash's end does.
        /// </summary>
        public static void credits(GameObject camera)
        {
            GameObject root = camera.transform.parent.gameObject;
            Button back = Wiring.add<Button>("Back", root);
            back.onClick.AddPersistentListener(back.gameObject.AddComponent<Splash>().onAnimationComplete);
            escapePresses(back);
            Credits credits = root.GetComponentInChildren<Credits>(true);
            credits.lines = new List<TextPrinter>();
            foreach (string line in new[] { "roleLine", "creditLine" })
            {
                TextPrinter printer = Wiring.add<TextPrinter>(line, credits.gameObject);
                printer.textComponent = printer.gameObject.AddComponent<Text>();
                credits.lines.Add(printer);
            }
            credits.creditPairs = new[]
            {
                new CreditPair { roleNameTranslation = new LocalizedString(), roleName = "Design", roleCredit = new[] { "The design team" } },
                new CreditPair { roleNameTranslation = new LocalizedString(), roleName = "Programming", roleCredit = new[] { "The programming team", "The tools team" } },
                new CreditPair { roleNameTranslation = new LocalizedString(), roleName = "Thanks to all our players", roleCredit = new string[0] },
            };
        }
    }

    /// <summary>
    /// A list row's button as its prefab holds it, calling its own row once the game clones the
    /// row from the template: a controls row's slot (1, 2) opens the rebinding window for that
    /// slot (BindingItem.bindClick), a campaign row (0) selects its campaign.
    /// </summary>
    public class RowButton : MonoBehaviour
    {
        public int slot;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(click);
        }

        void click()
        {
            if (slot > 0)
                GetComponentInParent<BindingItem>().bindClick(slot);
            else
                GetComponentInParent<CustomCampaignItem>().selectCampaign();
        }
    }
}
