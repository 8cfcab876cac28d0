/*
 * Keeps the game's localization in step with the saved language option and refreshes the default
 * new-fleet name whenever the locale changes. On the first enable in the process it either waits
 * for localization to finish initializing and then applies the saved or fallback locale, or
 * applies it at once if initialization is already done. Later locale changes go through
 * SelectedLocaleChanged into Preload, which waits on the same initialization before re-running
 * Localize.init and reading the "newFleet" entry.
 */
using JALNERO;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Starmap;
using JALNERO.Sys;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Script.Fleet.UI.SystemMenus
{
    public class LocaleInit : MonoBehaviour
    {
        public LocalizedStringTable strategicStrings;
        /// <summary>
        /// Static, so the first-load path runs once per process across every instance and scene
        /// reload; it is set as soon as the load starts, not when it finishes.
        /// </summary>
        public static bool firstPreloadComplete;

        private void OnEnable()
        {
            // Subscribed before the first load, so the SelectedLocale assignments in
            // SelectedLanguageLoad also start Preload for the chosen locale.
            LocalizationSettings.SelectedLocaleChanged += SelectedLocaleChanged;
            if (!firstPreloadComplete)
            {
                if (!LocalizationSettings.InitializationOperation.IsDone)
                {
                    StartCoroutine(firstPreload());
                }
                else
                {
                    SelectedLanguageLoad();
                }
                firstPreloadComplete = true;
            }
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= SelectedLocaleChanged;
        }

        void SelectedLocaleChanged(Locale locale)
        {
            Debug.Log("Language change");
            StartCoroutine(Preload(locale));
        }

        IEnumerator firstPreload()
        {
            // Passing null makes Preload read the current selected locale itself, which it uses
            // only for the progress log.
            yield return Preload(null);
            SelectedLanguageLoad();
        }

        IEnumerator Preload(Locale locale)
        {
            // Wait for the system to finish initializing.
            var initOp = LocalizationSettings.InitializationOperation;

            // Polls once per frame; the locale lookup and log run at least once even when
            // initialization is already done.
            do
            {
                if (locale == null)
                {
                    locale = LocalizationSettings.SelectedLocaleAsync.Result;
                }
                Debug.Log(string.Format("{0} {1}%", locale?.Identifier.CultureInfo.NativeName, initOp.PercentComplete * 100));
                yield return null;
            }
            while (!initOp.IsDone);

            // A failed initialization is only logged; the code still goes on to initialize the
            // strings.
            if (initOp.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError(initOp.OperationException.ToString());
            }

            Localize.init();
            var strategicEntry = strategicStrings.GetTable().GetEntry("newFleet");
            if (strategicEntry == null)
            {
                StarFleet.defaultNewFleetName = "New fleet";
                yield break;
            }

            StarFleet.defaultNewFleetName = strategicEntry.LocalizedValue;
        }

        void SelectedLanguageLoad()
        {
            Locale locale = null;

            OptionsService opts = Service<OptionsService>.GetInstance();
            if (Service<SystemService>.GetInstance().allowLanguageChoice())
            {
                // An empty saved code means no choice was stored yet: the locale the localization
                // system already selected is kept and its code is written back to the options.
                if (opts.systemOptions.locale == "")
                {
                    new UnityEngine.Localization.Settings.SystemLocaleSelector();
                    locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
                    opts.systemOptions.locale = locale.Identifier.Code;
                    Debug.Log("Startup locale:" + locale);
                }
                else
                {
                    locale = Localize.getLocaleFromCode(opts.systemOptions.locale);
                }
                // Assigns only when the locale differs, so an unchanged choice does not raise
                // another SelectedLocaleChanged; a saved code that resolves to no locale falls
                // back to en-GB.
                if (locale != null && locale != UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale)
                {
                    UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = locale;
                }
                else if (locale == null)
                {
                    UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = Localize.getLocaleFromIdentifier("English (United Kingdom)(en-GB)");
                }
            }
            else
            {
                // Without language choice the locale is always en-GB, whatever the options hold.
                UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = Localize.getLocaleFromIdentifier("English (United Kingdom)(en-GB)");
            }

            // Same string refresh as the end of Preload, done here without waiting a frame.
            Localize.init();
            var strategicEntry = strategicStrings.GetTable().GetEntry("newFleet");
            if (strategicEntry == null)
            {
                StarFleet.defaultNewFleetName = "New fleet";
                return;
            }

            StarFleet.defaultNewFleetName = strategicEntry.LocalizedValue;
        }
    }
}
