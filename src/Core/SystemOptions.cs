/*
 * Holds the player's display, graphics-quality, language, interface, audio and key-binding
 * settings, saves them as JSON to settings.cfg under Application.persistentDataPath, and pushes
 * them into Unity and the input manager. The default constructor takes its defaults from the
 * current platform: the last listed resolution, the last quality preset and the input manager's
 * current bindings. load then overwrites whatever the file provides, and activate applies
 * resolution, quality, locale and mixer volumes in that order. Quality fields hold option-list
 * indices, and the paired id helpers convert them to and from Unity values. A qualitySettingPreset
 * of -1 marks custom quality, which is applied field by field instead of by switching preset.
 */
using JALNERO.Core.GBInput;
using JALNERO.Sys;
using JALNERO.Console;
using UnityEngine;
using UnityEngine.Localization;
using Defective.JSON;
using System.IO;
using JALNERO.Core.Database;
using JALNERO.Core.Database.Localization;
using UnityEngine.Audio; 
using System.Collections.Generic;

namespace JALNERO.Core {

public class SystemOptions {
	/// <summary>
	/// currently set display screenWidth.
	/// </summary>
	public int screenWidth;

	/// <summary>
	/// currently set display screenHeight.
	/// </summary>
	public int screenHeight;

	/// <summary>
	/// if the game is running full screen.
	/// </summary>
	public bool fullScreen;

	/// <summary>
	/// index to the quality setting preset.
	/// </summary>
	public int qualitySettingPreset;

	/// <summary>
	/// override for the quality settings preset's global texture limit mipmap.
	/// </summary>
	public int masterTextureLimit;

	/// <summary>
	/// override for the quality settings preset's anti aliasing value.
	/// </summary>
	public int antiAliasing;

	/// <summary>
	/// Index into shadowModes (0 disabled, 1 hard, 2 hard and soft), as produced by shadowModeToId;
	/// the default casts ShadowQuality.All, whose value is 2.
	/// </summary>
	public int shadowMode = (int) ShadowQuality.All;
	/// <summary>
	/// Stored as the raw ShadowResolution enum value and cast straight back when custom quality is
	/// applied.
	/// </summary>
	public int shadowResolution = (int) ShadowResolution.High;
	/// <summary>
	/// Unity's vertical-sync count, which doubles as the index into vSyncOptions: 0 is off and 2 is
	/// every second frame.
	/// </summary>
	public int vSyncCount = 1;
	public bool motionBlur = true;
	public bool bloom = true;

	/// <summary>
	/// An empty string means no saved language choice, and activate then leaves the selected locale
	/// alone.
	/// </summary>
	public string locale = "";
	public bool iconOverlay = true;
	public bool starmapEdgeScroll = true;

	/// <summary>
	/// Linear slider values from 0 to 1, turned into mixer decibels through volumeCurve in
	/// updateVolumeMixer.
	/// </summary>
	public float overallVolume = 1;
	public float soundFXVolume = 1;
	public float messageVoiceVolume = 1;
	public float unitVoiceVolume = 0.7f;
	public float musicVolume = 0.6f;
	public float titleMusicVolume = 1;
	public float ambientVolume = 0.8f;
	public float uiVolume = 1.0f;

	/// <summary>
	/// Keyed by binding name; load restores only names already present here.
	/// </summary>
	public Dictionary<string, GBInput.GBInput> keyBindings;

	private AnimationCurve volumeCurve;

	/// <summary>
	/// Option labels whose positions match the stored indices; for texture resolution, position 0
	/// (maximum) matches a global mipmap limit of 0.
	/// </summary>
	string[] shadowModes = { "graphicsQualityDisabled", "graphicsShadowSettingHard" , "graphicsShadowSettingHardAndSoft" };
	string[] textureResolutionOptions = { "graphicsQualityMaximum", "graphicsQualityHigh", "graphicsQualityMedium", "graphicsQualityLow", "graphicsQualityVeryLow" };
	string[] vSyncOptions = { "vSyncOff", "vSyncEvery", "vSyncEvery2", "vSyncEvery3", "vSyncEvery4" };

	/// <summary>
	/// Picks the last entry of Screen.resolutions, so an empty resolution list would make the index
	/// -1 and throw.
	/// </summary>
	public SystemOptions() {
		Resolution[] resolutions = Screen.resolutions;
		this.screenWidth = resolutions [resolutions.Length - 1].width;
		this.screenHeight = resolutions [resolutions.Length - 1].height;
		this.fullScreen = true;
		this.keyBindings = new Dictionary<string, GBInput.GBInput>(GBInputManager.getBindings());
		// Selects the last quality preset; with six presets this stores 5.
		this.qualitySettingPreset = Mathf.RoundToInt(QualitySettings.names.Length - 1);
		setupVolumeCurve();
	}

	/// <summary>
	/// Copy constructor init.
	/// </summary>
	/// <param name="original">Original.</param>
	public SystemOptions(SystemOptions original) {
		Resolution[] _resolutions = Screen.resolutions;

		screenWidth = original.screenWidth;
		screenHeight = original.screenHeight;
		fullScreen = original.fullScreen;

		keyBindings = new Dictionary<string, GBInput.GBInput>();
		foreach (KeyValuePair<string, GBInput.GBInput> item in original.keyBindings) {
			keyBindings.Add(item.Key, new GBInput.GBInput(item.Value));
		}

		qualitySettingPreset = original.qualitySettingPreset;
		masterTextureLimit = original.masterTextureLimit;
		antiAliasing = original.antiAliasing;
		shadowMode = original.shadowMode;
		shadowResolution = original.shadowResolution;
		vSyncCount = original.vSyncCount;

		locale = original.locale;
		motionBlur = original.motionBlur;
		bloom = original.bloom;
		iconOverlay = original.iconOverlay;
		starmapEdgeScroll = original.starmapEdgeScroll;

		overallVolume = original.overallVolume;
		soundFXVolume = original.soundFXVolume;
		messageVoiceVolume = original.messageVoiceVolume;
		unitVoiceVolume = original.unitVoiceVolume;
		musicVolume = original.musicVolume;
		// titleMusicVolume is not copied, so the copy keeps its field default.
		ambientVolume = original.ambientVolume;
		uiVolume = original.uiVolume;
		setupVolumeCurve();
	}

	/// <summary>
	/// Maps a 0–1 volume to decibels: 0 gives -80 dB, 0.1 gives -40, 0.3 gives -25 and 1 gives 0,
	/// with smooth interpolation between keys, so low slider values drop off steeply.
	/// </summary>
	private void setupVolumeCurve() {
		this.volumeCurve = new AnimationCurve(
			new Keyframe(0f, -80f),
			new Keyframe(0.1f, -40f),
			new Keyframe(0.3f, -25f),
			new Keyframe(1f, 0f)
		);
	}

	/// <summary>
	/// Returns the shared array itself, not a copy, so a caller that writes into it changes the
	/// labels for every later caller.
	/// </summary>
	public string[] getTextureResolutionOptions() {
		return this.textureResolutionOptions;
	}

	public string[] getShadowModes() {
		return this.shadowModes;
	}

	public string[] getVSyncOptions() {
		return this.vSyncOptions;
	}

	/// <summary>
	/// Records the preset index but reads whatever quality level is currently active without
	/// calling SetQualityLevel, so that level must already be presetIndex for the fields to match
	/// it.
	/// </summary>
	public void setQualityOptionsFromPreset(int presetIndex) {
		this.qualitySettingPreset = presetIndex;
		this.masterTextureLimit = QualitySettings.globalTextureMipmapLimit;
		this.antiAliasing = this.antialiasingSettingToId(QualitySettings.antiAliasing);
		this.shadowMode = this.shadowModeToId(QualitySettings.shadows);
		this.shadowResolution = (int) QualitySettings.shadowResolution;
		this.vSyncCount = QualitySettings.vSyncCount;
	}

	/// <summary>
	/// Switches Unity to the preset, with expensive changes applied, then mirrors the resulting
	/// values back into the fields; qualitySettingPreset itself is left unchanged.
	/// </summary>
	public void applyPresetQualityOptions(int presetIndex) {
		QualitySettings.SetQualityLevel(presetIndex, true);
		this.masterTextureLimit = QualitySettings.globalTextureMipmapLimit;
		this.antiAliasing = this.antialiasingSettingToId(QualitySettings.antiAliasing);
		this.shadowMode = this.shadowModeToId(QualitySettings.shadows);
		this.shadowResolution = (int) QualitySettings.shadowResolution;
		this.vSyncCount = QualitySettings.vSyncCount;
	}

	/// <summary>
	/// Marks the options as custom with -1, so that save and activate keep using the individual
	/// fields, then converts each stored index back to a Unity value, for example antiAliasing id 2
	/// to 4 samples.
	/// </summary>
	public void applyCustomQualityOptions() {
		this.qualitySettingPreset = -1;
		QualitySettings.globalTextureMipmapLimit = this.masterTextureLimit;
		QualitySettings.antiAliasing = idToAntialiasingSetting(this.antiAliasing);
		QualitySettings.shadows = idToShadowMode(this.shadowMode);
		QualitySettings.shadowResolution = (ShadowResolution) this.shadowResolution;
		QualitySettings.vSyncCount = this.vSyncCount;
	}

	/// <summary>
	/// Every binding is set before BuildPriorities runs, so priorities are computed once over the
	/// full set.
	/// </summary>
	public void applyKeyBindings() {
		foreach (KeyValuePair<string, GBInput.GBInput> item in keyBindings) {
			GBInputManager.set(item.Key, item.Value.keyCode, item.Value.modifiers, item.Value.keyCode2, item.Value.modifiers2);
		}
		GBInputManager.BuildPriorities();
	}

	/// <summary>
	/// Any value other than Disable or HardOnly maps to 2, so the initial assignment is always
	/// overwritten.
	/// </summary>
	public int shadowModeToId(ShadowQuality quality) {
		int idx = (int) ShadowQuality.All;
		switch (quality) {
			case ShadowQuality.Disable:
				idx = 0;
				break;
			case ShadowQuality.HardOnly:
				idx = 1;
				break;
			default: //all shadows
				idx = 2;
				break;
		}
		return idx;
	}

	/// <summary>
	/// Out-of-range indices such as -1 or 5 fall back to all shadows.
	/// </summary>
	public ShadowQuality idToShadowMode(int index) {
		ShadowQuality shadowMode = ShadowQuality.All;
		switch (index) {
			case 0:
				shadowMode = ShadowQuality.Disable;
				break;
			case 1:
				shadowMode = ShadowQuality.HardOnly;
				break;
			default:
				shadowMode = ShadowQuality.All;
				break;
		}
		return shadowMode;
	}

	public void activate(AudioMixer audioMixer) {
		// Resolution is set before quality, and volumes are set last.
		Screen.SetResolution(screenWidth, screenHeight, fullScreen);
		//set display settings first
		if (qualitySettingPreset == -1) {
			applyCustomQualityOptions();
		} else {
			applyPresetQualityOptions(qualitySettingPreset);
		}

		//set locale
		if (this.locale != "" && Service<SystemService>.GetInstance().allowLanguageChoice()) {
			// If localization has not finished initializing, the saved locale is silently not
			// applied on this call.
			if (UnityEngine.Localization.Settings.LocalizationSettings.InitializationOperation.IsDone) {
				UnityEngine.Localization.Locale savedLocale = Localize.getLocaleFromCode(this.locale);
				if (savedLocale != null) {
					UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = savedLocale;
				} else {
					// A saved code that matches no available locale falls back to this fixed UK
					// English identifier.
					UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = Localize.getLocaleFromIdentifier("English (United Kingdom)(en-GB)");
				}
			}
		}

		this.updateVolumeMixer(audioMixer);
	}

	/// <summary>
	/// Each name must match a parameter exposed on the mixer; Unity's SetFloat returns false for an
	/// unknown name, and that result is ignored here. For example, a music volume of 0.6 lands
	/// between -25 and 0 dB.
	/// </summary>
	public void updateVolumeMixer(AudioMixer audioMixer) {
		audioMixer.SetFloat("Master",            volumeCurve.Evaluate(this.overallVolume));
		audioMixer.SetFloat("Sound Effects",     volumeCurve.Evaluate(this.soundFXVolume));
		audioMixer.SetFloat("Voice (messages)",  volumeCurve.Evaluate(this.messageVoiceVolume));
		audioMixer.SetFloat("Voice (units)",     volumeCurve.Evaluate(this.unitVoiceVolume));
		audioMixer.SetFloat("Music",             volumeCurve.Evaluate(this.musicVolume));
		audioMixer.SetFloat("Title Music",       volumeCurve.Evaluate(this.titleMusicVolume));
		audioMixer.SetFloat("Ambience",          volumeCurve.Evaluate(this.ambientVolume));
		audioMixer.SetFloat("UI",  volumeCurve.Evaluate(this.uiVolume));
	}

	/// <summary>
	/// Writes the sections game, screen, gfxQuality, gfxSettings, sound and keyBindings2;
	/// titleMusicVolume is not written, so it is never restored by load.
	/// </summary>
	public void save() {
		JSONObject o = new JSONObject(JSONObject.Type.OBJECT);

		JSONObject game = new JSONObject(JSONObject.Type.OBJECT);
		game.AddField("language", locale);
		game.AddField("iconOverlay", iconOverlay);
		game.AddField("starmapEdgeScroll", starmapEdgeScroll);

		JSONObject screen = new JSONObject(JSONObject.Type.OBJECT);
		screen.AddField("screenWidth", screenWidth);
		screen.AddField("screenHeight", screenHeight);
		screen.AddField("fullScreen", fullScreen);

		JSONObject gfxQuality = new JSONObject(JSONObject.Type.OBJECT);
		gfxQuality.AddField("qualitySettingPreset", qualitySettingPreset);
		gfxQuality.AddField("masterTextureLimit", masterTextureLimit);
		gfxQuality.AddField("antiAliasing", antiAliasing);
		gfxQuality.AddField("shadowMode", shadowMode);
		gfxQuality.AddField("shadowResolution", shadowResolution);
		gfxQuality.AddField("vSyncCount", vSyncCount);

		JSONObject gfxSettings = new JSONObject(JSONObject.Type.OBJECT);
		gfxSettings.AddField("motionBlur", motionBlur);
		gfxSettings.AddField("bloom", bloom);

		JSONObject sound = new JSONObject(JSONObject.Type.OBJECT);
		sound.AddField("overallVolume", overallVolume);
		sound.AddField("soundFXVolume", soundFXVolume);
		sound.AddField("messageVoiceVolume", messageVoiceVolume);
		sound.AddField("unitVoiceVolume", unitVoiceVolume);
		sound.AddField("musicVolume", musicVolume);
		sound.AddField("ambientVolume", ambientVolume);
		sound.AddField("uiVolume", uiVolume);

		// Each binding becomes {"primary": {"key": ..., "modifiers": [...]}, "secondary": {...}},
		// with KeyCode values written as their enum names, which load parses back.
		JSONObject keyBindingsJSON = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<string, GBInput.GBInput> item in keyBindings) {
			JSONObject currentInputJSON = new JSONObject(JSONObject.Type.OBJECT);
			keyBindingsJSON.AddField(item.Key.ToString(), currentInputJSON);

			JSONObject[] inputJSON = { new JSONObject(JSONObject.Type.OBJECT), new JSONObject(JSONObject.Type.OBJECT) };
			List<KeyCode> modifierList;
			// Pass 0 writes the primary key and its modifiers, and pass 1 writes the secondary
			// ones.
			for (int i = 0; i < 2; i++) {
				if (i == 0) {
					currentInputJSON.AddField("primary", inputJSON[i]);
					inputJSON[0].AddField("key", item.Value.keyCode.ToString());
					modifierList = item.Value.modifiers;
				} else {
					currentInputJSON.AddField("secondary", inputJSON[i]);
					inputJSON[1].AddField("key", item.Value.keyCode2.ToString());
					modifierList = item.Value.modifiers2;
				}
				JSONObject modifiersJSON = new JSONObject(JSONObject.Type.ARRAY);
				inputJSON[i].AddField("modifiers", modifiersJSON);
				for (int j = 0; j < modifierList.Count; j++) {
					modifiersJSON.Add(modifierList[j].ToString());
				}
			}
		}

		o.AddField("game", game);
		o.AddField("screen", screen);
		o.AddField("gfxQuality", gfxQuality);
		o.AddField("gfxSettings", gfxSettings);
		o.AddField("sound", sound);
		o.AddField("keyBindings2", keyBindingsJSON);
	
		var saveString = o.Print(true);
		// Overwrites any existing settings file.
		StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/settings.cfg");
		sw.WriteLine(saveString);
		sw.Close();
	}

	public void load() {
		// With no settings file, nothing changes and the current values, defaults included,
		// remain.
		if (File.Exists(Application.persistentDataPath + "/settings.cfg")) {
			var sr = new StreamReader(Application.persistentDataPath + "/settings.cfg");
			var readString = sr.ReadToEnd();
			sr.Close();
			JSONObject o = new JSONObject(readString);

			// Each game field is optional, and a missing one keeps its current value.
			JSONObject game = o.GetField("game");
			if (game != null) {
				JSONObject languageJSON = game.GetField("language");
				if (languageJSON != null) {
					locale = languageJSON.stringValue;
				}
				JSONObject iconOverlayJSON = game.GetField("iconOverlay");
				if (iconOverlayJSON != null) {
					iconOverlay = iconOverlayJSON.boolValue;
				}
				JSONObject edgeScrollJSON = game.GetField("starmapEdgeScroll");
				if (edgeScrollJSON != null) {
					starmapEdgeScroll = edgeScrollJSON.boolValue;
				}
			}

			JSONObject screen = o.GetField("screen");
			// There is no null check here, so a missing screen section or field throws, and all
			// three values are replaced by those of a freshly built default instance.
			try {
				screenWidth = (int) screen.GetField("screenWidth").intValue;
				screenHeight = (int) screen.GetField("screenHeight").intValue;
				fullScreen = (bool) screen.GetField("fullScreen").boolValue;
			} catch (System.Exception e) {
				Service<ConsoleController>.GetInstance().logException("Error reading resolution settings, some defaults may be used.", e);
				SystemOptions defaults = new SystemOptions();
				screenWidth = defaults.screenWidth;
				screenHeight = defaults.screenHeight;
				fullScreen = defaults.fullScreen;
			}

			JSONObject gfxQuality = o.GetField("gfxQuality");
			if (gfxQuality != null) {
				// Fields are assigned in order, so a failure partway through keeps the earlier
				// ones from the file and leaves the rest unchanged.
				try {
					qualitySettingPreset = (int) gfxQuality.GetField("qualitySettingPreset").intValue;
					masterTextureLimit = (int) gfxQuality.GetField("masterTextureLimit").intValue;
					antiAliasing = (int) gfxQuality.GetField("antiAliasing").intValue;
					shadowMode = (int) gfxQuality.GetField("shadowMode").intValue;
					shadowResolution = (int) gfxQuality.GetField("shadowResolution").intValue;
					vSyncCount = (int) gfxQuality.GetField("vSyncCount").intValue;
				} catch {
					Service<ConsoleController>.GetInstance().logWarning("Error reading graphics quality settings, some defaults may be used.");
				}
			}

			JSONObject gfxSettings = o.GetField("gfxSettings");
			if (gfxSettings != null) {
				try {
					motionBlur = (bool) gfxSettings.GetField("motionBlur").boolValue;
					bloom = (bool) gfxSettings.GetField("bloom").boolValue;
				} catch {
					Service<ConsoleController>.GetInstance().logWarning("Error reading graphics settings, some defaults may be used.");
				}
			}

			JSONObject sound = o.GetField("sound");
			if (sound != null) {
				// As with graphics quality, a missing field stops the reading there, and the
				// remaining volumes keep their current values.
				try {
					overallVolume        = sound.GetField("overallVolume").floatValue;
					soundFXVolume        = sound.GetField("soundFXVolume").floatValue;
					messageVoiceVolume   = sound.GetField("messageVoiceVolume").floatValue;
					unitVoiceVolume   	 = sound.GetField("unitVoiceVolume").floatValue;
					musicVolume          = sound.GetField("musicVolume").floatValue;
					ambientVolume        = sound.GetField("ambientVolume").floatValue;					
					uiVolume		     = sound.GetField("uiVolume").floatValue;
				} catch (System.Exception e) {
					Service<ConsoleController>.GetInstance().logException("Error reading sound settings, some defaults may be used.", e);
				}
			}

			JSONObject keyBindings2JSON = o.GetField("keyBindings2");
			// These buffers are cleared and reused for every binding instead of being allocated
			// per entry.
			List<KeyCode> modifier1 = new List<KeyCode>();
			List<KeyCode> modifier2 = new List<KeyCode>();
			KeyCode key1 = KeyCode.None;
			KeyCode key2 = KeyCode.None;

			// Iterates the bindings already known, so names that appear only in the file are
			// ignored.
			foreach (KeyValuePair<string, GBInput.GBInput> item in keyBindings) {
				// Each binding has its own try, so a missing section, missing entry or unparsable
				// key name skips only that binding and leaves the manager's existing binding in
				// place.
				try {

					List<JSONObject> keyModifiersJSON = null;
					List<JSONObject> keyModifiersJSON2 = null;
					modifier1.Clear();
					modifier2.Clear();
					key1 = 0;
					key2 = 0;
					JSONObject input = null;
					JSONObject input2 = null;
					string keyString = item.Key.ToString();
					JSONObject keyBindingGame = keyBindings2JSON.GetField(keyString);

					input = keyBindingGame.GetField("primary");
					// Key names are parsed ignoring case, matching the enum names that save
					// writes.
					key1 = (KeyCode) System.Enum.Parse(typeof(KeyCode), input.GetField("key").stringValue, true);

					keyModifiersJSON = input.GetField("modifiers").list;
					if (keyModifiersJSON != null) {
						for (int i = 0; i < keyModifiersJSON.Count; i++) {
							modifier1.Add((KeyCode) System.Enum.Parse(typeof(KeyCode), keyModifiersJSON[i].stringValue, true));
						}
					}

					input2 = keyBindingGame.GetField("secondary");
					key2 = (KeyCode) System.Enum.Parse(typeof(KeyCode), input2.GetField("key").stringValue, true);

					keyModifiersJSON2 = input2.GetField("modifiers").list;
					if (keyModifiersJSON2 != null) {
						for (int i = 0; i < keyModifiersJSON2.Count; i++) {
							modifier2.Add((KeyCode) System.Enum.Parse(typeof(KeyCode), keyModifiersJSON2[i].stringValue, true));
						}
					}

					GBInputManager.set(keyString, key1, modifier1, key2, modifier2);
				} catch {
				}
			}
			// The field is reassigned from the manager instead of being built here, and priorities
			// are rebuilt after all bindings are set.
			keyBindings = GBInputManager.getBindings();
			GBInputManager.BuildPriorities();
		}
	}

	/// <summary>
	/// Insertion order 0, 2, 4 and 8 gives the ids 0 to 3 that the two helpers below derive from
	/// enumeration position.
	/// </summary>
	public Dictionary<int, string> getAntiAliasingNames() {
		Dictionary<int, string> aaNames = new Dictionary<int, string>();
        aaNames.Add(0, "graphicsQualityDisabled");
		aaNames.Add(2, "2x");
		aaNames.Add(4, "4x");
		aaNames.Add(8, "8x");
		return aaNames;
	}

	/// <summary>
	/// Walks the table to the settingIndex-th entry: id 2 gives 4 samples, while an out-of-range id
	/// such as 7 gives 0.
	/// </summary>
	public int idToAntialiasingSetting(int settingIndex) {
		Dictionary<int, string> aaNames = getAntiAliasingNames();
        int current = 0;
		foreach (KeyValuePair<int, string> pair in aaNames) {
			if (current == settingIndex) {
				return pair.Key;
			}
			current++;
		}
		return 0; // no AA
	}

	/// <summary>
	/// The reverse lookup: 8 samples gives id 3, and an unlisted value such as 16 gives 0.
	/// </summary>
	public int antialiasingSettingToId(int settingValue) {
		Dictionary<int, string> aaNames = getAntiAliasingNames();
        int current = 0;
		foreach (KeyValuePair<int, string> pair in aaNames) {
			if (pair.Key == settingValue) {
				return current;
			}
			current++;
		}
		return 0; // no AA
	}

    /// <summary>
    /// Get the available locale names.
    /// </summary>
    /// <returns>The locale names.</returns>
    /// <param name="fixFirstLetter">If set to <c>true</c> the first letter of each name is made upper case.</param>
    public List<string> getLocaleNames(bool fixFirstLetter = true) {
        List<string> names = new List<string>();
        // Uses each locale's native culture name, so "français" becomes "Français" when
        // fixFirstLetter is true.
        for (int i = 0; i < UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales.Count; i ++) {
            var name = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales[i].Identifier.CultureInfo.NativeName;
            if (fixFirstLetter) {
                names.Add(char.ToUpper(name[0]) + name.Substring(1));
            } else {
                names.Add(name);
            }
        }
        return names;
    }
}
}
