/*
 * Loads one locale's key-to-text pairs from a JSON file under streaming assets into a static
 * dictionary and answers lookups from it. Separate helpers find a Locale among the Localization
 * package's available locales by identifier, native name or code, and read entries from a
 * LocalizedStringTable. The dictionary starts empty, so GetText returns only its fallback until
 * init has run. Each locale finder returns null when nothing matches.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

using System.IO;
using System.Collections.Generic;

using JALNERO.Core.Data;

using System.Linq;
using JALNERO.Core.Attributes;
using UnityEngine.Localization.Metadata;

namespace JALNERO.Core.Database.Localization {
	public class Localize{

		// Set translations
        private static Dictionary<string, string> translations = new Dictionary<string, string>();

        public static void init() {
			translations = loadLocaleTranslations(LocalizationSettings.SelectedLocale);
		}
		
		// Using the per-locale translations file in streaming assets
		public static string GetText(string key, string ifNotFound = "") {
        	string foundString;
			// A stored empty or null value is treated the same as a missing key.
			if (translations.TryGetValue(key, out foundString) == true && foundString != "" && foundString != null) {return foundString;}
			else {return ifNotFound;}
		}

		public static Dictionary<string, string> loadLocaleTranslations(Locale locale) {
			// The file name is built from the locale identifier's string form, inside a Locale
			// folder under streaming assets.
			string translationsPath = Path.Combine(Application.streamingAssetsPath + "/Locale", "translations-" + locale.Identifier.ToString() + ".json");

			if(File.Exists(translationsPath)){
				StreamReader reader = new StreamReader(translationsPath);
				string jsonString = reader.ReadToEnd ();
				reader.Close ();
				// Parsed with the Defective JSON library; each value then passes through
				// GameData.convertStringFromJson before it is stored.
				var jsonData = new Defective.JSON.JSONObject (jsonString).ToDictionary ();
				var innerJsonData = new Dictionary<string, string>();
				foreach (var item in jsonData) {
					innerJsonData [item.Key] = JALNERO.Core.Data.GameData.convertStringFromJson (item.Value);
				}
				return innerJsonData;
			}else{
				// A missing file yields an empty dictionary, so every GetText call falls back to
				// its default.
				return new Dictionary<string, string>();
			}
		}
		
		/// <summary>
		/// Linear scan comparing identifier strings, logging each comparison.
		/// </summary>
		public static Locale getLocaleFromIdentifier(string localeIdentifier) {
			for(int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++){
				Debug.Log(LocalizationSettings.AvailableLocales.Locales[i].Identifier.ToString() + " vs " + localeIdentifier );
				if(LocalizationSettings.AvailableLocales.Locales[i].Identifier.ToString() == localeIdentifier){
					return LocalizationSettings.AvailableLocales.Locales[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Lower-cases both sides, so the native-name match ignores case.
		/// </summary>
		public static Locale getLocaleFromNativeName(string nativeName) {
			for(int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++){
				Debug.Log(LocalizationSettings.AvailableLocales.Locales[i].Identifier.CultureInfo.NativeName.ToLower() + " vs " + nativeName.ToLower());
				if(LocalizationSettings.AvailableLocales.Locales[i].Identifier.CultureInfo.NativeName.ToLower() == nativeName.ToLower()){
					return LocalizationSettings.AvailableLocales.Locales[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Matches the identifier Code exactly, with no case folding.
		/// </summary>
		public static Locale getLocaleFromCode(string code) {
			for(int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++){
				if(LocalizationSettings.AvailableLocales.Locales[i].Identifier.Code == code){
					return LocalizationSettings.AvailableLocales.Locales[i];
				}
			}
			return null;
		}

		public static string GetTranslatedText(string key, LocalizedStringTable table, string ifUnavailable = ""){
			StringTableEntry s = table.GetTable().GetEntry(key);
			// With no entry, returns the key itself when no fallback is given, otherwise the
			// fallback.
			if(s == null){
				if(ifUnavailable == ""){
						return key;	//Translation not available...
				}
				return ifUnavailable;
			}
			return s.LocalizedValue;
		}
	}
}
