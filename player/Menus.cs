using System.Collections.Generic;
using Assets.Script.Fleet.UI.SystemMenus;
using JALNERO.Menu;
using JALNERO.UI.Animation;
using JALNERO.UI.SystemMenus;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the title menu and the credits scenes hold beyond their root behaviours: the screens
    /// the menu opens start hidden, the options' controls call their handlers, and the credits
    /// have their lines and pairs.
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

        /// <summary>Scenes/credits: two printed lines (role, names) and the pairs they show.</summary>
        public static void credits(GameObject camera)
        {
            GameObject root = camera.transform.parent.gameObject;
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
}
