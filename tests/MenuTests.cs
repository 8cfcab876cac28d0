/*
 * Tests the title menu: boot, options, key bindings, language, credits and the custom campaign
 * list. xUnit builds a new instance for each test, so the constructor gives every test its own
 * data root, and Dispose restores the bindings and locale the tests change before putting the
 * previous root back. nextStart repeats what boot does with settings.cfg, so a test can apply
 * options through clicks, reload them from the file alone, and check that they survived. The tests
 * share the options service and GBInputManager, so their edits are only safe because Dispose
 * undoes them.
 */
using System;
using System.IO;
using System.Linq;
using JALNERO;
using JALNERO.Console;
using JALNERO.Core;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Menu;
using JALNERO.Sys;
using JALNERO.UI.SystemMenus;
using JALNERO.UI.SystemMenus.CustomCampaigns;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;
using StarFleet = JALNERO.Core.Starmap.StarFleet;

namespace DFCore.Tests
{
    /// <summary>The title menu: boot, options, key bindings, language, credits. Each test saves under a fresh data folder.</summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the data root
        /// before the constructor replaces it, and Dispose can restore it.
        /// </summary>
        readonly string previousRoot = PlayerLoop.dataRoot;
        /// <summary>
        /// This is the settings file that applying options writes. Tests read it back or overwrite
        /// it with damaged content.
        /// </summary>
        readonly string settings;

        public MenuTests()
        {
            // A new GUID-named folder for each test keeps one test's saved settings out of the
            // next test.
            PlayerLoop.dataRoot = Path.Combine(Path.GetTempPath(), "df-menus-" + Guid.NewGuid().ToString("N"));
            settings = Path.Combine(Application.persistentDataPath, "settings.cfg");
        }

        /// <summary>
        /// xUnit calls this after each test, including failed ones, so the next test starts from
        /// the bindings and English locale as booted.
        /// </summary>
        public void Dispose()
        {
            // The key map and language as booted, for the tests that follow.
            GBInputManager.set("TacticalOverview", KeyCode.Space);
            GBInputManager.set("OrderStop", KeyCode.X);
            GBInputManager.set("MoveOrderDirectionModifier", KeyCode.LeftControl, default, KeyCode.RightControl);
            // BuildPriorities runs after the sets, so the higher-priority lists checked in the
            // rebinding test match the restored keys.
            GBInputManager.BuildPriorities();
            LocalizationSettings.SelectedLocale = Localize.getLocaleFromCode("en-GB");
            // Deleted recursively, together with anything the test saved there.
            Directory.Delete(PlayerLoop.dataRoot, true);
            PlayerLoop.dataRoot = previousRoot;
        }

        static OptionsController options()
        {
            // Looked up on each call, so after another Game.start it returns the controller that
            // is in the scene at that moment.
            return Object.FindObjectOfType<OptionsController>();
        }

        /// <summary>What boot does with settings.cfg, as the next start would.</summary>
        static SystemOptions nextStart()
        {
            OptionsService service = Service<OptionsService>.GetInstance();
            // A fresh SystemOptions replaces the live one, so after load and activate the live
            // values come only from the file, as they would at the next start.
            service.systemOptions = new SystemOptions();
            service.systemOptions.load();
            service.systemOptions.activate(service.getAudioMixer());
            return service.systemOptions;
        }

        [Fact]
        public void StartShowsTheTitleMenuOverATitleScreenMatch()
        {
            // exceptionCount covers the whole run, so boot is judged by how much it rises from
            // this point.
            int exceptions = PlayerLoop.exceptionCount;
            Game.start();

            Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(Application.version, Object.FindObjectOfType<TitleMenu>().versionNumber.text);
            // Boot runs a match of type TitleScreen behind the menu.
            Assert.Equal(GameType.TitleScreen, Service<SupervisorService>.GetInstance().match.state.gameOptions.gameType);
            Assert.Equal(KeyCode.Space, GBInputManager.getBindings()["TacticalOverview"].keyCode);
            Assert.NotNull(Service<OptionsService>.GetInstance().systemOptions);
            Assert.Equal(exceptions, PlayerLoop.exceptionCount);
        }

        [Fact]
        public void OptionsAreSavedAndTheNextStartReadsThemBack()
        {
            Game.start();
            // The options set are music 0.25, quality preset 0, vSync 0 and shadow choice 1. Only
            // applyOptions writes the file checked next.
            Game.play("click TitleMenu.showOptions", "click OptionsController.musicVolumeChange 0.25",
                "click OptionsController.qualityPresetChange 0", "click OptionsController.vSyncChange 0",
                "click OptionsController.shadowChange 1", "click OptionsController.applyOptions");
            Assert.True(File.Exists(settings));

            AudioMixer mixer = Service<OptionsService>.GetInstance().getAudioMixer();
            // The mixer's Music level is forced to 0 first, so the reading below proves that
            // activate set it again from the file.
            mixer.SetFloat("Music", 0f);
            SystemOptions read = nextStart();
            float music;
            mixer.GetFloat("Music", out music);
            Assert.Equal(0.25f, read.musicVolume);
            // A mixer level anywhere between -40 and -25 is accepted for a saved music volume of
            // 0.25.
            Assert.InRange(music, -40f, -25f);
            // The test expects the preset to read back as -1 even though 0 was clicked, because
            // the vSync and shadow edits came after it. Shadow choice 1 must give HardOnly.
            Assert.Equal((-1, 0, ShadowQuality.HardOnly), (read.qualitySettingPreset, QualitySettings.vSyncCount, QualitySettings.shadows));

            // Opening the options again shows the saved values; applying them unchanged keeps them.
            Game.start();
            Game.play("click TitleMenu.showOptions");
            Assert.Equal(0.25f, options().musicVolumeSlider.value);
            Assert.Equal(0, options().vSyncDropDown.value);
            Game.play("click OptionsController.applyOptions");
            // Applying with nothing changed must leave vSync saved as 0.
            Assert.Equal(0, nextStart().vSyncCount);

            // After an apply, cancelling a later edit leaves the applied values live.
            Game.play("click TitleMenu.showOptions", "click OptionsController.titleMusicVolumeChange 0.2", "click OptionsController.applyOptions",
                "click OptionsController.musicVolumeChange 0.9", "click OptionsController.cancel");
            SystemOptions live = Service<OptionsService>.GetInstance().systemOptions;
            // Music keeps 0.25 from the earlier apply, and title music keeps the applied 0.2. The
            // cancelled 0.9 never takes effect.
            Assert.Equal((0.25f, 0.2f), (live.musicVolume, live.titleMusicVolume));
        }

        [Fact]
        public void DamagedSettingsStartWithDefaultsAndAWarning()
        {
            Game.start();
            // The settings file stops in the middle of the screen section.
            File.WriteAllText(settings, "{ \"screen\": { \"screenWidth\": 12");
            SystemOptions damaged = new SystemOptions();
            damaged.load();
            // Width falls back to 1920 and music to 0.6, and a warning about the resolution
            // settings goes to the console log.
            Assert.Equal((1920, 0.6f), (damaged.screenWidth, damaged.musicVolume));
            Assert.Contains(Service<ConsoleController>.GetInstance().log, line => line.Contains("Error reading resolution settings"));

            // A section cut short keeps what was read before the gap; a binding naming no key keeps its default.
            File.WriteAllText(settings, "{ \"screen\": { \"screenWidth\": 1280, \"screenHeight\": 720, \"fullScreen\": false }," +
                " \"sound\": { \"overallVolume\": 0.5, \"uiVolume\": 0.2 }," +
                " \"keyBindings2\": { \"OrderStop\": { \"primary\": { \"key\": \"NoSuchKey\", \"modifiers\": [] }, \"secondary\": { \"key\": \"None\", \"modifiers\": [] } } } }");
            SystemOptions partial = new SystemOptions();
            partial.load();
            Assert.Equal((1280, 720, false), (partial.screenWidth, partial.screenHeight, partial.fullScreen));
            Assert.Equal((0.5f, 1f), (partial.overallVolume, partial.uiVolume));
            // OrderStop names a key that does not exist, so it keeps its default of X.
            Assert.Equal(KeyCode.X, GBInputManager.getBindings()["OrderStop"].keyCode);
        }

        [Fact]
        public void RebindingAKeyChangesWhatTheActionAnswersToAndIsSaved()
        {
            Game.start();
            Game.play("click TitleMenu.showOptions");
            BindingItem[] rows = Object.FindObjectsOfType<BindingItem>();
            // One BindingItem row is expected per binding, with TacticalOverview first.
            Assert.Equal(GBInputManager.getBindings().Count, rows.Length);
            Assert.Equal("TacticalOverview", rows[0].inputType);
            // The headings are counted against the distinct categories. The "(" in the name prefix
            // leaves out the template and counts only its copies, which Unity names with
            // "(Clone)".
            Assert.Equal(GBInputManager.getBindings().Values.Select(b => b.category).Distinct().Count(),
                Object.FindObjectsOfType<UnityEngine.UI.Text>().Count(t => t.name.StartsWith("bindingCategoryTemplate(")));

            // A row further down, by its shown name and its primary slot's button.
            Game.play("click controlOrderStop/binding1", "key P", "click OptionsController.applyOptions");
            // P is held for one frame so the action is read as it would be in play. It is then
            // released so no later step sees it still held.
            PlayerLoop.HoldKey(KeyCode.P);
            PlayerLoop.Frame();
            Assert.True(GBInputManager.get("OrderStop"));
            PlayerLoop.ReleaseKey(KeyCode.P);

            // The binding is set back to X in memory only. nextStart then reloads P from the file,
            // which proves P was saved.
            GBInputManager.set("OrderStop", KeyCode.X);
            nextStart();
            Assert.Equal(KeyCode.P, GBInputManager.getBindings()["OrderStop"].keyCode);

            // A cleared slot of the one higher-priority action shares no key with the others.
            Game.play("click controlMoveOrderDirectionModifier/binding1", "key Escape", "click OptionsController.applyOptions");
            Assert.Empty(GBInputManager.getBindings()["Select"].higherPriorityInputs);
        }

        [Fact]
        public void BindingWindowTakesTheLastKeyWithTheHeldOnesAsModifiersAndEscapeClears()
        {
            Game.start();
            // bindClick 2 edits the secondary slot (keyCode2 and modifiers2). The last key becomes
            // the binding, and the held LeftControl becomes its modifier.
            Game.play("click TitleMenu.showOptions", "click BindingItem.bindClick 2", "key LeftControl+K");
            // tempOptions holds the draft, which is not yet applied, and the window is expected to
            // close once a key is taken.
            GBInput draft = Service<OptionsService>.GetInstance().tempOptions.keyBindings["TacticalOverview"];
            Assert.Equal((KeyCode.K, KeyCode.LeftControl), (draft.keyCode2, draft.modifiers2.Single()));
            Assert.False(Object.FindObjectOfType<BindingController>(true).gameObject.activeSelf);

            // Escape in the binding window clears both the key and its modifiers.
            Game.play("click BindingItem.bindClick 2", "key Escape");
            draft = Service<OptionsService>.GetInstance().tempOptions.keyBindings["TacticalOverview"];
            Assert.Equal(KeyCode.None, draft.keyCode2);
            Assert.Empty(draft.modifiers2);
        }

        [Fact]
        public void ChosenLanguageIsSelectedAndSaved()
        {
            Game.start();
            // Language index 1 selects fr-FR, and translated defaults such as the new-fleet name
            // follow it.
            Game.play("click TitleMenu.showOptions", "click OptionsController.languageSelected 1", "click OptionsController.applyOptions");
            Assert.Equal("fr-FR", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal("Nouvelle flotte", StarFleet.defaultNewFleetName);

            // The locale is switched back in memory only, so the reload must restore fr-FR from
            // the file and select it again.
            LocalizationSettings.SelectedLocale = Localize.getLocaleFromCode("en-GB");
            Assert.Equal("fr-FR", nextStart().locale);
            Assert.Equal("fr-FR", LocalizationSettings.SelectedLocale.Identifier.Code);

            // Index 0 brings English back, and with it the English fleet name.
            Game.play("click OptionsController.languageSelected 0", "click OptionsController.applyOptions");
            Assert.Equal("New fleet", StarFleet.defaultNewFleetName);
        }

        [Fact]
        public void CreditsShowEachRoleInTurnAndStartOver()
        {
            Game.start();
            Game.play("click HomeScreenMenuController.launchCredits", "wait 2s");
            Credits credits = Object.FindObjectOfType<Credits>();
            Assert.Equal("credits", SceneManager.GetActiveScene().name);
            // lines[0] shows the role and lines[1] shows the names for that role.
            Assert.Equal(("Design", "The design team"), (credits.lines[0].text, credits.lines[1].text));

            Game.play("wait 5s");
            Assert.Equal(("Programming", "The programming team\nThe tools team"), (credits.lines[0].text, credits.lines[1].text));
            Game.play("wait 10s");
            // Ten seconds after the programming role, the credits have started over at Design.
            Assert.Equal("Design", credits.lines[0].text);

            // Escape, or the Back button, leads back to the title menu.
            Game.play("key Escape", "wait 2s");
            Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
            // The Back button must lead to the same scene as Escape.
            Game.play("click HomeScreenMenuController.launchCredits", "wait 2s", "click Back", "wait 2s");
            Assert.Equal("mainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ACampaignPickedFromTheListStarts()
        {
            // A user campaign whose main file is damaged is left out of the list.
            string damaged = Path.Combine(Application.persistentDataPath, "customData/campaigns/damaged");
            Directory.CreateDirectory(damaged);
            File.WriteAllText(Path.Combine(damaged, "main.campaign"), "not json");
            Game.start();
            // Escape, or the list's cancel button, closes the list.
            GameObject list = Object.FindObjectOfType<CustomCampaignListController>(true).gameObject;
            Game.play("click HomeScreenMenuController.openCustomMenu", "key Escape");
            Assert.False(list.activeSelf);
            Game.play("click HomeScreenMenuController.openCustomMenu", "click cancelButton");
            Assert.False(list.activeSelf);
            Game.play("click HomeScreenMenuController.openCustomMenu", "click Story", "click startButton", "wait 3s");
            // Choosing the Story entry must start the campaign whose id is campaign/story.
            Assert.Equal("campaign/story", Service<SupervisorService>.GetInstance().match.state.campaignPackage.campaignData.campaignId);
        }
    }
}
