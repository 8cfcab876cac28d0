using System;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.Tactical.UI;
using JALNERO.Core.Tactical.UI.StationManager;
using JALNERO.Tactical.UI.Modals;
using JALNERO.UI.Buttons;
using JALNERO.UI.Tactical;
using JALNERO.UI.Tactical.Modules;
using JALNERO.UI.Tactical.ShipBuild;
using JALNERO.UI.Tactical.ShipList;
using JALNERO.UI.Tactical.StationManager;
using JALNERO.UI.Widgets.Dropdown;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The battle HUD's parts beyond what Battle.tactical lays out: objects of their own where the
    /// scene has one per panel (each selection group's ship list, the station build list and the
    /// station module list), the command palette with its pages and abilities panel, the build
    /// queues modal, and the command points readout. The fields left unset are filled afterwards
    /// with the rest of the scene.
    /// </summary>
    public static class Hud
    {
        public static void tactical(GameObject root)
        {
            GameUIReferences refs = root.GetComponentInChildren<GameUIReferences>(true);
            GameObject ui = refs.gameObject;

            // Ship list: every selection group shows its ships in a list of its own.
            refs.shipListUI = Wiring.add<ShipListController>("shipListUI", ui);
            GameObject groupTemplate = Wiring.node("selectionGroupItemTemplate", refs.shipListUI.gameObject, false);
            groupTemplate.AddComponent<SelectionGroupUI>().shipList = Wiring.add<ShipList>("shipList", groupTemplate);
            refs.shipListUI.selectionGroupItemTemplate = groupTemplate;

            // Stations beside the battle: the panel holds the build list (build progress, with the
            // build queues modal and its button) and the module list (station abilities). A list
            // without build progress has no build queues, nor its rows a progress bar.
            foreach (string field in new[] { "buildProgressUIController", "buildManagerUIController" })
                Wiring.leftEmpty.Add(typeof(StationListItem).GetField(field));
            Wiring.leftEmpty.Add(typeof(StationListManager).GetField("buildQueuesUi"));
            Wiring.leftEmpty.Add(typeof(GameUIReferences).GetField("buildManagerUiController"));
            // The build queues' current build is made from its template once an order is queued.
            Wiring.leftEmpty.Add(typeof(BuildManagerUIController).GetField("currentItem"));
            refs.stationPanel = Wiring.add<StationPanel>("stationPanel", ui);
            refs.stationBuildListManager = stationList("stationBuildListManager", refs.stationPanel.gameObject, false, true);
            refs.stationModuleListManager = stationList("stationModuleListManager", refs.stationPanel.gameObject, true, false);
            refs.stationModuleListManager.hideIfNoModules = true;
            BuildQueuesUI queues = Wiring.add<BuildQueuesUI>("buildQueuesUi", ui, false);
            queues.queueItemTemplate = Wiring.add<BuildManagerUIController>("queueItemTemplate", queues.gameObject, false);
            BuildOptionUI option = Wiring.add<BuildOptionUI>("buildItemTemplate", queues.queueItemTemplate.gameObject, false);
            option.toolTip = Wiring.add<ConfigurableAdvancedTooltip>("toolTip", option.gameObject, false);
            queues.queueItemTemplate.buildItemTemplate = option;
            refs.stationBuildListManager.buildQueuesUi = queues;
            Wiring.add<ExcessDisplay>("excessDisplay", queues.gameObject).buildQueuesUI = queues;
            Wiring.add<TacticalModalManager>("tacticalModalManager", ui).buildQueuesUi = queues;
            Wiring.add<UnityEngine.UI.Button>("buildQueuesButton", refs.stationBuildListManager.gameObject).onClick.AddPersistentListener(queues.toggle);

            // The command palette: the order page (laid out by Battle.tactical), the abilities
            // panel, and the tactics, weapons and hangars pages.
            GameObject palette = Wiring.node("CommandPalette", ui);
            palette.AddComponent(type("CommandPalette"));
            Wiring.add<ModulePanelController>("moduleContainer", palette);
            Wiring.node("Weapons", palette).AddComponent(type("Weapons"));
            hangars(palette, root.GetComponentInChildren<JALNERO.UI.Tactical.CarrierManager.CarrierManagerController>(true));
            tactics(palette);
            refs.shortcutController = Wiring.add<ShortcutController>("shortcutController", ui);
            refs.shortcutController.modulePanelController = palette.GetComponentInChildren<ModulePanelController>(true);
            refs.shortcutController.stationModulePanelController = refs.stationModuleListManager;

            Wiring.add<CommandPointsUIController>("commandPoints", ui);
        }

        static StationListManager stationList(string name, GameObject parent, bool modules, bool build)
        {
            StationListManager list = Wiring.add<StationListManager>(name, parent);
            list.stationItemTemplate = Wiring.add<StationListItem>("stationItemTemplate", list.gameObject, false);
            list.stationItemTemplate.modulesList = modules;
            list.stationItemTemplate.buildProgress = build;
            if (build)
                list.stationItemTemplate.buildProgressUIController = Wiring.add<BuildProgressUIController>("buildProgressUIController", list.stationItemTemplate.gameObject);
            return list;
        }

        /// <summary>
        /// The hangars page: launch all (the page's own launch) and dock all (the carrier panel's),
        /// each with its shortcut.
        /// </summary>
        static void hangars(GameObject palette, JALNERO.UI.Tactical.CarrierManager.CarrierManagerController carriers)
        {
            GameObject page = Wiring.node("Hangars", palette);
            Component component = page.AddComponent(type("Hangars"));
            UnityEngine.Events.UnityAction launch = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), component, "launchButton");
            foreach (var (name, input, action) in new[] { ("LaunchAll", "OrderLaunchAll", launch), ("DockAll", "OrderDockAll", (UnityEngine.Events.UnityAction)carriers.dockAll) })
            {
                GameObject button = Wiring.node(name, page);
                UnityEngine.UI.Button click = button.AddComponent<UnityEngine.UI.Button>();
                ConfigurableButton configurable = button.AddComponent<ConfigurableButton>();
                configurable.button = click;
                configurable.shortcut = input;
                button.AddComponent(type("CommandPaletteButton"));
                click.onClick.AddPersistentListener(action);
            }
        }

        /// <summary>
        /// The tactics page: one button per formation, by the name the page looks it up by, and
        /// the two priority drop-downs, one item per priority, labelled as the page parses it.
        /// </summary>
        static void tactics(GameObject palette)
        {
            GameObject page = Wiring.node("Tactics", palette);
            Component component = page.AddComponent(type("Tactics"));
            foreach (string formation in new[] { "Line", "Wall", "Cross", "Claw", "Delta" })
            {
                // Its click sets the formation and has the pages refresh.
                GameObject button = Wiring.node(formation, page);
                UnityEngine.UI.Button click = button.AddComponent<UnityEngine.UI.Button>();
                button.AddComponent<ConfigurableButton>().button = click;
                button.AddComponent(type("CommandPaletteButton"));
                button.AddComponent(type("TriggerUpdateEvent"));
                click.onClick.AddPersistentListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), component, "formation" + formation + "Button"));
            }
            Wiring.set(component, "subsystemTargetList", dropDown(page, "subsystemTargetList", Enum.GetNames(typeof(AIControl.SubsystemPriorities))));
            Wiring.set(component, "enemyTargetList", dropDown(page, "enemyTargetList", Enum.GetNames(typeof(AIControl.EnemyPriorities))));
        }

        static GameObject dropDown(GameObject page, string name, string[] items)
        {
            GameObject list = Wiring.node(name, page);
            UnityEngine.UI.Text label = Wiring.add<UnityEngine.UI.Text>("dropDownLabel", page);
            foreach (string item in items)
            {
                MenuItem menuItem = Wiring.add<MenuItem>(item, list);
                menuItem.label = Wiring.add<UnityEngine.UI.Text>("label", menuItem.gameObject);
                menuItem.label.text = item;
                menuItem.dropDownLabel = label;
                menuItem.dropDownList = list;
            }
            return list;
        }

        static Type type(string name)
        {
            return typeof(GameUIReferences).Assembly.GetType("JALNERO.UI.Tactical.CommandPalette." + name, true);
        }
    }
}
