/*
 * Gives the player each scene it can load, by name: every registered builder calls build with the
 * scene's behaviour types and a camera set-up. build puts a tagged main camera, an EventSystem and
 * one child object per behaviour type under an inactive root. It then runs the console, pause-menu
 * and speed-control wiring and the camera set-up, fills the fields, and activates the root last.
 */
using System;
using Assets.Script.Fleet.UI.SystemMenus;
using Assets.Scripts.DF.Core.Tactical;
using Assets.Scripts.DF.Core.UI.SystemMenus;
using JALNERO.Console;
using JALNERO.Core.Campaign;
using JALNERO.Core.CampaignManager;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Menu;
using JALNERO.UI.CampaignManager;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.UI.SystemMenus;
using JALNERO.UI.SystemMenus.CustomCampaigns;
using JALNERO.UI.Tactical;
using JALNOTO.Platform;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>
    /// What each scene holds, since engine scenes are not written: its root behaviours, each on
    /// an object of its own under one root, with their fields filled as a scene file would.
    /// </summary>
    public static class Scenes
    {
        public const string first = "Splash";

        public static void register()
        {
            // The first scene is registered under the same constant that Program passes to
            // LoadFirstScene.
            PlayerLoop.RegisterScene(first, () => build(Menus.splash, typeof(Splash), typeof(SteamGameClient), typeof(EOSGameClient)));
            PlayerLoop.RegisterScene("mainMenu", () => build(Menus.mainMenu,
                typeof(TitleMenu), typeof(LocaleInit), typeof(MusicPlayer), typeof(Fader), typeof(HomeScreenMenuController),
                typeof(NewGameMenuController), typeof(OptionsController), typeof(BindingController),
                typeof(CustomCampaignListController), typeof(SystemMenuController), typeof(ConsoleView)));
            PlayerLoop.RegisterScene("Scenes/credits", () => build(Menus.credits, typeof(Credits), typeof(Fader)));
            // The camera's parent is the scene root, since build parents the camera to the root
            // before it calls the set-up.
            PlayerLoop.RegisterScene(SupervisorService.managerSceneName, () => build(camera => { Manager.scene(camera); Scripts.manager(camera.transform.parent.gameObject); },
                typeof(ConsoleView), typeof(MusicPlayer), typeof(ManagerController), typeof(StateController), typeof(StarmapUI), typeof(ModalManager),
                typeof(TurnButtonController), typeof(AutosaveController), typeof(TurnCounter), typeof(ResourceCounterController),
                typeof(ResearchCounterController), typeof(ProtomatterCounterController), typeof(DesignButtonController),
                typeof(ReverseEngineeringStatusButtonController), typeof(Fader)));
            // This controller type is looked up by its full name in the assembly that holds
            // MapController.
            PlayerLoop.RegisterScene(SupervisorService.tacticalSceneName, () => build(Battle.tactical,
                typeof(MusicPlayer), typeof(MapController), typeof(GameUIReferences), typeof(MapController).Assembly.GetType("Assets.Script.Fleet.UI.Tactical.VictoryStateUIController"),
                typeof(Assets.Script.Fleet.Game.Tactical.WithdrawController),
                typeof(JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationManager), typeof(ConsoleView)));
        }

        /// <summary>
        /// Builds a scene under an inactive root, fills the fields, then activates it, so that
        /// Awake and OnEnable run top-down with the fields set, and Start on the next frame.
        /// </summary>
        static GameObject build(Action<GameObject> cameraSetUp, params Type[] behaviours)
        {
            GameObject root = Wiring.node("Scene", null, false);
            GameObject camera = new GameObject("Main Camera");
            // The MainCamera tag lets Camera.main find this camera, which Program's point, inView
            // and followPointed rely on.
            camera.tag = "MainCamera";
            camera.transform.SetParent(root.transform, false);
            camera.AddComponent<Camera>();
            Wiring.add<EventSystem>("EventSystem", root);
            foreach (Type type in behaviours)
                Wiring.node(type.Name, root).AddComponent(type);
            // These run after every behaviour node exists because they search under the root;
            // SpeedControls adds nothing unless a GameUIReferences is present, so only the
            // tactical scene gets speed controls.
            ConsoleWiring.wire(root);
            PauseMenu.wire(root);
            SpeedControls.wire(root);
            // The set-up runs before fill, so what it adds is filled as well.
            if (cameraSetUp != null)
                cameraSetUp(camera);
            Wiring.fill(root);
            root.SetActive(true);
            return root;
        }
    }
}
