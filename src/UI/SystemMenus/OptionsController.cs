/*
 * Drives the options screen: it builds the key-binding list, fills the graphics, language and
 * volume controls from the saved options, and records each edit in the OptionsService's
 * tempOptions draft. Opening the screen (OnEnable) calls getBindingsByCategory, which replaces
 * tempOptions with a fresh copy of systemOptions, so every visit starts from the saved values. UI
 * callbacks then edit only tempOptions, except that volume edits are also previewed on the audio
 * mixer at once. applyOptions copies the draft to systemOptions, saves it and applies it, while
 * cancel only restores the mixer from systemOptions. Key bindings are captured by a
 * BindingController, which calls setBinding to store the result and refresh the matching
 * BindingItem.
 */
using JALNERO.Core;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GBInput;
using JALNERO.Core.Sys;
using JALNERO.Sys;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace JALNERO.UI.SystemMenus
{
    public class OptionsController : MonoBehaviour
    {
        /// <summary>
        /// Category headers keyed by category name, kept across visits so reopening the screen
        /// reuses the same Text objects instead of making new ones from the template.
        /// </summary>
        Dictionary<string, Text> bindingCategoryItems = new Dictionary<string, Text>();
        /// <summary>
        /// Rows keyed by input type; setBinding uses this to refresh the row whose binding just
        /// changed.
        /// </summary>
        Dictionary<string, BindingItem> bindingItems = new Dictionary<string, BindingItem>();
        public SystemMenuController systemMenuController;
        public GameObject bindingCategoryTemplate;
        public GameObject bindingItemTemplate;
        public LocalizedStringTable controlsStringTable;
        public LocalizedStringTable menuStringTable;

        public BindingController bindingController;
        public AudioMixer audioMixer;
        private float audioBottom = -80;

        public GameObject languageLockedInfo;

        #region Game Tab Settings

        public Dropdown languagesDropDown;

        #endregion
        #region Graphics Tab Settings
        public Dropdown resolutionDropDown;
        public Dropdown qualityPresetDropDown;

        public Dropdown vSyncDropDown;
        public Dropdown textureResolutionDropDown;
        public Dropdown antiAliasingDropDown;
        public Dropdown shadowModeDropDown;
        public Dropdown shadowResolutionDropDown;

        public Toggle fullScreenToggle;
        public Toggle motionBlurToggle;
        public Toggle bloomToggle;
        public Toggle iconOverlayToggle;

        public Toggle starmapEdgeScrollToggle;

        #endregion

        #region Sound Tab Settings
        public Slider overallVolumeSlider;
        public Slider soundFXVolumeSlider;
        public Slider messageVoiceVolumeSlider;
        public Slider unitVoiceVolumeSlider;
        public Slider musicVolumeSlider;
        public Slider titleMusicVolumeSlider;
        public Slider ambientVolumeSlider;
        public Slider uiVolumeSlider;
        #endregion

        public GameObject customOptionsContainer;

        public GameObject gameOptionsTab;

        void OnEnable()
        {
            // The game options tab is shown only when SystemService allows a language choice.
            gameOptionsTab.SetActive(Service<SystemService>.GetInstance().allowLanguageChoice());
            // The templates are hidden; the visible entries are the copies made from them by
            // createFromTemplate.
            bindingItemTemplate.SetActive(false);
            bindingCategoryTemplate.SetActive(false);
            // Calling getBindingsByCategory first also replaces tempOptions with a copy of
            // systemOptions, so the draft exists before the dropdown and slider assignments below
            // can trigger handlers that write into it.
            foreach (var bindingCat in getBindingsByCategory())
            {
                Text catItem;
                if (!bindingCategoryItems.ContainsKey(bindingCat.Key))
                {
                    catItem = UIController.createFromTemplate<Text>(bindingCategoryTemplate);
                    bindingCategoryItems.Add(bindingCat.Key, catItem);
                }
                else
                {
                    catItem = bindingCategoryItems[bindingCat.Key];
                }

                // Category titles come from the controls table under "category" plus the key, with
                // a visible fallback when the entry is missing.
                var translatedCategoryName = controlsStringTable.GetTable().GetEntry("category" + bindingCat.Key);
                if (translatedCategoryName != null)
                {
                    catItem.text = translatedCategoryName.LocalizedValue;
                }
                else
                {
                    catItem.text = "NO TRANSLATION: " + bindingCat.Key;
                }

                for (int i = 0; i < bindingCat.Value.Count; i++)
                {
                    BindingItem item;
                    if (!bindingItems.ContainsKey(bindingCat.Value[i].inputType))
                    {
                        item = UIController.createFromTemplate<BindingItem>(bindingItemTemplate);
                        bindingItems.Add(bindingCat.Value[i].inputType, item);
                    }
                    else
                    {
                        item = bindingItems[bindingCat.Value[i].inputType];
                    }

                    // init runs on reused rows too, so their text reflects the fresh draft and not
                    // edits from an earlier visit.
                    item.init(bindingCat.Value[i].inputType, bindingCat.Value[i], controlsStringTable);
                }
            }

            // Options are filled before choices are set, because setDropDownChoices assigns
            // indices into these lists.
            populateDropDowns();
            setDropDownChoices();
            var systemOptionsSnapshot = Service<OptionsService>.GetInstance().systemOptions;
            populateVolumeOptions(systemOptionsSnapshot);
            // Language can only be changed when the menu runs in Game mode; otherwise the dropdown
            // is disabled and languageLockedInfo is shown.
            if (systemMenuController.operatingMode != SystemMenuController.OperatingMode.Game)
            {
                languageLockedInfo.SetActive(true);
                languagesDropDown.interactable = false;
            }
            else
            {
                languageLockedInfo.SetActive(false);
                languagesDropDown.interactable = true;
            }
        }

        /// <summary>
        /// Setting Slider.value raises the slider's onValueChanged event, so any volume handler
        /// wired to a slider runs as well.
        /// </summary>
        void populateVolumeOptions(SystemOptions options)
        {
            overallVolumeSlider.value = options.overallVolume;
            soundFXVolumeSlider.value = options.soundFXVolume;
            messageVoiceVolumeSlider.value = options.messageVoiceVolume;
            unitVoiceVolumeSlider.value = options.unitVoiceVolume;
            musicVolumeSlider.value = options.musicVolume;
            titleMusicVolumeSlider.value = options.titleMusicVolume;
            ambientVolumeSlider.value = options.ambientVolume;
            uiVolumeSlider.value = options.uiVolume;
        }

        /// <summary>
        /// Keeps modes whose refresh rate is within 1 Hz of the current one, sorted by largest
        /// width and then largest height. populateDropDowns, setDropDownChoices and
        /// resolutionSelected each call this, and a dropdown index means the same mode in all three
        /// only because they get the same order. At 60 Hz, a 1920x1080 mode at 59.94 Hz is kept and
        /// one at 144 Hz is dropped.
        /// </summary>
        Resolution[] getResolutions()
        {
            return Screen.resolutions.Where(x => Math.Abs(x.refreshRateRatio.value - Screen.currentResolution.refreshRateRatio.value) <= 1).OrderByDescending(x => x.width).ThenByDescending(x => x.height).ToArray();
        }

        /// <summary>
        /// Groups the draft's key bindings by category, in dictionary enumeration order. Besides
        /// returning the groups, it replaces tempOptions with a new copy of systemOptions,
        /// discarding any unapplied edits, so calling it also resets the draft.
        /// </summary>
        public static Dictionary<string, List<GBInput>> getBindingsByCategory()
        {
            var optionsService = Service<OptionsService>.GetInstance();
            // The returned GBInput objects come from this new draft, which is the one setBinding
            // later edits.
            optionsService.tempOptions = new SystemOptions(optionsService.systemOptions);
            var result = new Dictionary<string, List<GBInput>>();
            foreach (var input in optionsService.tempOptions.keyBindings)
            {
                if (!result.ContainsKey(input.Value.category))
                {
                    result.Add(input.Value.category, new List<GBInput>());
                }
                result[input.Value.category].Add(input.Value);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the option lists of every dropdown from the current hardware, the quality
        /// settings and systemOptions, clearing each first so repeated visits do not add
        /// duplicates.
        /// </summary>
        public void populateDropDowns()
        {
            OptionsService optionsService = Service<OptionsService>.GetInstance();

            resolutionDropDown.ClearOptions();
            var resolutions = getResolutions();
            List<string> resNames = new List<string>();
            for (int i = 0; i < resolutions.Length; i++)
            {
                resNames.Add(resolutions[i].width.ToString() + " x " + resolutions[i].height.ToString());
            }

            resolutionDropDown.AddOptions(resNames);

            qualityPresetDropDown.ClearOptions();
            var qualityNames = QualitySettings.names.ToList();
            // "Custom" takes index 0 and shifts every quality level up by one; setDropDownChoices
            // and qualityPresetChange undo this by adding and subtracting 1.
            qualityNames.Insert(0, "Custom");
            qualityPresetDropDown.AddOptions(translateSettingsOptionList(qualityNames.ToArray(), "graphicsQuality").ToList());

            vSyncDropDown.ClearOptions();
            vSyncDropDown.AddOptions(translateSettingsOptionList(optionsService.systemOptions.getVSyncOptions()).ToList());

            textureResolutionDropDown.ClearOptions();
            textureResolutionDropDown.AddOptions(translateSettingsOptionList(optionsService.systemOptions.getTextureResolutionOptions()).ToList());

            antiAliasingDropDown.ClearOptions();
            antiAliasingDropDown.AddOptions(translateSettingsOptionList(optionsService.systemOptions.getAntiAliasingNames().Values.ToArray()).ToList());

            shadowModeDropDown.ClearOptions();
            shadowModeDropDown.AddOptions(translateSettingsOptionList(optionsService.systemOptions.getShadowModes()).ToList());

            shadowResolutionDropDown.ClearOptions();
            // Names come from Unity's ShadowResolution enum, whose values run from 0 in
            // declaration order, so the dropdown index equals the stored shadowResolution value.
            shadowResolutionDropDown.AddOptions(translateSettingsOptionList(Enum.GetNames(typeof(ShadowResolution)), "graphicsQuality").ToList());

            languagesDropDown.ClearOptions();
            languagesDropDown.AddOptions(optionsService.systemOptions.getLocaleNames(true));
        }

        /// <summary>
        /// Each option is looked up in the menu table as prefix plus option; a missing entry keeps
        /// the untranslated text, so the result has the same length and order as the input. With
        /// prefix "graphicsQuality", "Custom" is looked up as "graphicsQualityCustom".
        /// </summary>
        public string[] translateSettingsOptionList(string[] untranslatedOptions, string prefix = "")
        {
            var result = new string[untranslatedOptions.Length];
            for (int i = 0; i < untranslatedOptions.Length; i++)
            {
                var translatedSetting = menuStringTable.GetTable().GetEntry(prefix + untranslatedOptions[i]);
                if (translatedSetting != null)
                {
                    result[i] = translatedSetting.LocalizedValue;
                }
                else
                {
                    result[i] = untranslatedOptions[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Selects the saved systemOptions values in the controls that populateDropDowns filled.
        /// </summary>
        public void setDropDownChoices()
        {
            OptionsService optionsService = Service<OptionsService>.GetInstance();
            var resolutions = getResolutions();
            // The loop does not stop at a match, so if two modes share a size the later index
            // wins; if none matches, the dropdown keeps its previous value.
            for (int i = 0; i < resolutions.Length; i++)
            {
                if (resolutions[i].width == optionsService.systemOptions.screenWidth && resolutions[i].height == optionsService.systemOptions.screenHeight)
                {
                    resolutionDropDown.value = i;
                }
            }
            // A saved preset of -1 (custom) shows as index 0, and preset 2 shows as index 3.
            qualityPresetDropDown.value = optionsService.systemOptions.qualitySettingPreset + 1;
            textureResolutionDropDown.value = optionsService.systemOptions.masterTextureLimit;
            antiAliasingDropDown.value = optionsService.systemOptions.antiAliasing;
            shadowModeDropDown.value = optionsService.systemOptions.shadowMode;
            shadowResolutionDropDown.value = optionsService.systemOptions.shadowResolution;
            vSyncDropDown.value = optionsService.systemOptions.vSyncCount;

            // The toggles are set without notification, so their change handlers do not run here.
            fullScreenToggle.SetIsOnWithoutNotify(optionsService.systemOptions.fullScreen);
            motionBlurToggle.SetIsOnWithoutNotify(optionsService.systemOptions.motionBlur);
            bloomToggle.SetIsOnWithoutNotify(optionsService.systemOptions.bloom);
            iconOverlayToggle.SetIsOnWithoutNotify(optionsService.systemOptions.iconOverlay);
            starmapEdgeScrollToggle.SetIsOnWithoutNotify(optionsService.systemOptions.starmapEdgeScroll);

            try
            {
                // The dropdown index is found by the locale's native name in the name list; any
                // exception falls back to the first language.
                var locale = Localize.getLocaleFromCode(optionsService.systemOptions.locale);
                if (locale != null)
                {
                    languagesDropDown.value = optionsService.systemOptions.getLocaleNames(false).IndexOf(locale.Identifier.CultureInfo.NativeName);
                }
                Debug.Log(locale);
                Debug.Log(optionsService.systemOptions.locale);
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
                languagesDropDown.value = 0;
            }
        }

        /// <summary>
        /// Commits the draft: after the copy the options are saved, activated on the audio mixer
        /// and their key bindings applied, and every PostProcessOptionsController receives them.
        /// </summary>
        public void applyOptions()
        {
            var optionsService = Service<OptionsService>.GetInstance();
            // A copy of the draft becomes the live options, so later edits to tempOptions do not
            // reach systemOptions.
            optionsService.systemOptions = new SystemOptions(optionsService.tempOptions);
            // The copy constructor leaves titleMusicVolume out, so it is carried over here.
            optionsService.systemOptions.titleMusicVolume = optionsService.tempOptions.titleMusicVolume;
            optionsService.systemOptions.save();
            optionsService.systemOptions.activate(optionsService.getAudioMixer());
            optionsService.systemOptions.applyKeyBindings();
            // Inactive objects are included so post-processing that is currently hidden also gets
            // the new settings.
            var postProcessControllers = FindObjectsByType<PostProcessOptionsController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var ppController in postProcessControllers)
            {
                ppController.applySettings(optionsService.systemOptions);
            }
        }

        public void removeOptions()
        {
        }

        /// <summary>
        /// Opens the capture panel; its result comes back later through setBinding.
        /// </summary>
        public void showKeyBindWindow(string inputType, int slot)
        {
            bindingController.init(inputType, slot);
        }

        /// <summary>
        /// Writes a captured key and its modifiers into the draft's binding: slot 1 sets keyCode
        /// and modifiers, slot 2 sets keyCode2 and modifiers2, and any other slot leaves the
        /// binding as it was. The row is refreshed in every case. Nothing reaches systemOptions
        /// until applyOptions. Requires tempOptions to hold inputType and bindingItems to have a
        /// row for it, both set up by OnEnable.
        /// </summary>
        public void setBinding(string inputType, int slot, KeyCode keyCode, List<KeyCode> modifiers)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            var binding = optionsService.tempOptions.keyBindings[inputType];
            if (slot == 1)
            {
                binding.keyCode = keyCode;
                binding.modifiers = modifiers;
            }
            else if (slot == 2)
            {
                binding.keyCode2 = keyCode;
                binding.modifiers2 = modifiers;
            }
            bindingItems[inputType].init(binding.inputType, binding, controlsStringTable);
        }

        public void fullScreenChange(bool setting)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            // Toggle handlers skip the write when no draft exists.
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.fullScreen = setting;
            }
        }

        public void motionBlurChange(bool setting)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.motionBlur = setting;
            }
        }

        public void bloomChange(bool setting)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.bloom = setting;
            }
        }

        public void iconOverlayChange(bool setting)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.iconOverlay = setting;
            }
        }

        public void starmapEdgeScrollChange(bool setting)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.starmapEdgeScroll = setting;
            }
        }

        /// <summary>
        /// Dropdown index 0 is "Custom", stored as preset -1, and shows the custom settings
        /// container; index 3 stores preset 2 and hides it.
        /// </summary>
        public void qualityPresetChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.qualitySettingPreset = index - 1;

            if (optionsService.tempOptions.qualitySettingPreset == -1)
            {
                customOptionsContainer.SetActive(true);
            }
            else
            {
                customOptionsContainer.SetActive(false);
            }
        }

        public void resolutionSelected(int index)
        {
            // index refers to the list from getResolutions, recomputed here so it matches the
            // dropdown order built in populateDropDowns.
            var resolutions = getResolutions();
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.screenWidth = resolutions[index].width;
            optionsService.tempOptions.screenHeight = resolutions[index].height;
        }

        public void textureResolutionChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            // The dropdown index is stored as it is for these settings, so the option order must
            // match the values SystemOptions expects.
            optionsService.tempOptions.masterTextureLimit = index;
        }

        public void antiAliasingChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.antiAliasing = index;
        }

        public void shadowChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.shadowMode = index;
        }

        public void shadowResolutionChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.shadowResolution = index;
        }

        public void vSyncChange(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.tempOptions.vSyncCount = index;
        }

        /// <summary>
        /// Maps the chosen index back through the same native-name list that filled the dropdown to
        /// a locale code; a name with no locale leaves the draft's locale unchanged.
        /// </summary>
        public void languageSelected(int index)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            var locale = Localize.getLocaleFromNativeName(optionsService.systemOptions.getLocaleNames(true)[index]);
            if (locale != null)
            {
                optionsService.tempOptions.locale = locale.Identifier.Code;
            }
        }

        /// <summary>
        /// Volume handlers write the draft and push it to the mixer at once as a preview; cancel
        /// restores the mixer from systemOptions, and applyOptions keeps the new levels.
        /// </summary>
        public void overallVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.overallVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void sfxVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.soundFXVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void messageVoiceVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.messageVoiceVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void unitVoiceVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.unitVoiceVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void musicVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.musicVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void titleMusicVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.titleMusicVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void ambientVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.ambientVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        public void uiVolumeChange(float value)
        {
            var optionsService = Service<OptionsService>.GetInstance();
            if (optionsService.tempOptions != null)
            {
                optionsService.tempOptions.uiVolume = value;
                optionsService.tempOptions.updateVolumeMixer(optionsService.getAudioMixer());
            }
        }

        /// <summary>
        /// Only the mixer is reverted; tempOptions keeps its edits until getBindingsByCategory
        /// replaces it on the next OnEnable.
        /// </summary>
        public void cancel()
        {
            var optionsService = Service<OptionsService>.GetInstance();
            optionsService.systemOptions.updateVolumeMixer(optionsService.getAudioMixer());
        }

        /// <summary>
        /// A default-constructed SystemOptions supplies the default levels; here only the sliders
        /// are moved, through populateVolumeOptions.
        /// </summary>
        public void restoreDefaultVolume()
        {
            SystemOptions defaultOptions = new SystemOptions();
            populateVolumeOptions(defaultOptions);
        }
    }
}
