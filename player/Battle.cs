using System;
using System.Collections.Generic;
using System.Reflection;
using JALNERO;
using JALNERO.UI.Tactical.ShipList;
using JALNERO.UI.Tactical.ShipList.Grids;
using JALNERO.UI.Tactical.ShipList.Ship;
using JALNERO.UI.Tactical.ShipUI;
using JALNERO.UI.Widgets.Dropdown;
using UnityEngine;
using UnityEngine.Events;

namespace Player
{
    /// <summary>
    /// What the battle scene holds beyond its root behaviours: the camera's CameraPosition, a
    /// screen fader, the end-of-battle overlay's texts and buttons, the withdraw button, the
    /// notification template, the deploy list (its ship list in deploy mode), the carrier panel, the order
    /// palette, the build queues button, and the HUD's templates, each carrying the component the
    /// code clones it for.
    /// </summary>
    public static class Battle
    {
        // (behaviour, template field, component the clones are read for)
        static readonly Type[][] templates =
        {
            new[] { typeof(ShipListController), typeof(SelectionGroupUI) },
            new[] { typeof(ShipList), typeof(ShipButton), typeof(ShipButtonStack), typeof(ShipListGrid), typeof(StackListGrid) },
            new[] { typeof(ShipUIManager), typeof(ShipUI), typeof(TurretUI) },
            new[] { game("JALNERO.UI.Tactical.CommandPalette.Orders"), typeof(MenuItem) },
            new[] { game("JALNERO.UI.Tactical.CommandPalette.Weapons"), game("JALNERO.UI.Tactical.CommandPalette.WeaponButton") },
            new[] { typeof(WeaponList), typeof(AttributeListItem), typeof(AttributeListItem) },
            new[] { typeof(StrongList), typeof(AttributeListItem) },
            new[] { typeof(ModuleList), typeof(AttributeListItem) },
            new[] { typeof(FighterList), typeof(AttributeListItem) },
        };

        static readonly string[][] templateFields =
        {
            new[] { "selectionGroupItemTemplate" },
            new[] { "shipListItemTemplate", "shipListStackItemTemplate", "buttonGridTemplate", "buttonGridStackTemplate" },
            new[] { "shipDetailedUITemplate", "turretDetailedUITemplate" },
            new[] { "destinationTemplate" },
            new[] { "weaponButtonTemplate" },
            new[] { "template", "destroyedTemplate" },
            new[] { "template" },
            new[] { "template" },
            new[] { "template" },
        };

        // (button name, input) of the order palette
        static readonly string[] orderButtons =
        {
            "Attack", "OrderAttack", "AttackTurrets", "OrderAttackTurrets", "Move", "OrderMove", "MoveBackwards", "OrderMoveBackwards",
            "Retreat", "OrderRetreat", "Guard", "OrderGuard", "Capture", "OrderCapture", "Repair", "OrderRepair", "Stop", "OrderStop",
            "HoldFireToggle", "OrderHoldFire", "MaxRangeToggle", "OrderMaxRange", "MineNearest", "OrderMineNearest", "Detonate", "OrderDetonate",
            "BalancedStance", "", "AggressiveStance", "", "DefensiveStance", "", "Evacuate", "",
        };

        static Type game(string name)
        {
            return typeof(CameraPosition).Assembly.GetType(name, true);
        }

        public static void tactical(GameObject camera)
        {
            // The camera starts out from the map's centre, beyond the biggest station there (radius 250).
            CameraPosition view = camera.AddComponent<CameraPosition>();
            view.cameraDistance = view.cameraDistanceFollower = 500f;
            Wiring.runtimeOnly.Add(typeof(ShipUI));
            GameObject root = camera.transform.parent.gameObject;
            // The deploy list (player ships waiting in hyperspace) beside the ship list.
            // The screen fader the end-of-battle overlay fades out with.
            Wiring.add<JALNERO.Menu.Fader>("Fader", root);
            endScreen(root);
            withdraw(root);
            // A notification on screen is a line of text.
            JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationManager notifications = root.GetComponentInChildren<JALNERO.UI.Tactical.TacticalNotifications.TacticalNotificationManager>(true);
            notifications.notificationTemplate = Wiring.node("notificationTemplate", notifications.gameObject, false);
            Wiring.add<TMPro.TextMeshProUGUI>("text", notifications.notificationTemplate);
            // The carrier panel, and the order palette: one button per order, by the name the
            // palette looks it up by, with the input that is its shortcut.
            JALNERO.UI.Tactical.CarrierManager.CarrierManagerController carriers = Wiring.add<JALNERO.UI.Tactical.CarrierManager.CarrierManagerController>("CarrierManagerController", root);
            // Its hangar readout (refnames, status and leader of each craft) is a developer's aid, left hidden.
            carriers.carrierContent = Wiring.add<UnityEngine.UI.Text>("carrierContent", carriers.gameObject, false);
            GameObject orders = Wiring.node("Orders", root);
            for (int i = 0; i < orderButtons.Length; i += 2)
            {
                GameObject button = Wiring.node(orderButtons[i], orders);
                button.AddComponent<JALNERO.UI.Buttons.ConfigurableButton>();
                Wiring.set(button.AddComponent(game("JALNERO.UI.Tactical.CommandPalette.CommandPaletteButton")), "inputType", orderButtons[i + 1]);
            }
            orders.AddComponent(game("JALNERO.UI.Tactical.CommandPalette.Orders"));
            Component deployList = Wiring.node("ShipDeployListController", root).AddComponent(game("JALNERO.UI.Tactical.ShipList.ShipDeployListController"));
            Hud.tactical(root);
            // The HUD's build button, with its shortcut, opens and closes the build queues.
            JALNERO.UI.Tactical.StationManager.BuildQueuesUI queues = root.GetComponentInChildren<JALNERO.UI.Tactical.StationManager.BuildQueuesUI>(true);
            JALNERO.UI.Buttons.ConfigurableButton buildButton = Wiring.add<JALNERO.UI.Buttons.ConfigurableButton>("buildQueuesButton", queues.transform.parent.gameObject);
            buildButton.shortcut = "OpenBuildQueues";
            buildButton.setPrimaryAction(data => queues.toggle());
            // Templates hold further behaviours with templates of their own: fill, give the
            // templates their components, and again until nothing new is made.
            for (bool made = true; made;)
            {
                Wiring.fill(root);
                made = false;
                foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                    for (int i = 0; i < templates.Length; i++)
                        if (templates[i][0].IsInstanceOfType(behaviour))
                            for (int j = 0; j < templateFields[i].Length; j++)
                                made |= template(behaviour, templateFields[i][j], templates[i][j + 1]);
            }
            ((ShipList)deployList.GetType().GetField("shipList").GetValue(deployList)).operatingMode = ShipList.OperatingMode.Deploy;
            hangarRow(carriers.templateHangarItem);
            // A stack of launched squadrons of one type (with two or more carriers selected) is its own button, with its own tag.
            JALNERO.UI.Tactical.CarrierManager.HangarItemLaunchedStack stack = carriers.templateHangarItemLaunchedStack;
            stack.gameObject.AddComponent<JALNERO.UI.Tactical.CarrierManager.SquadronStackButtonHandler>().hangarItemLaunchedStack = stack;
            stack.tutorialElement = stack.gameObject.AddComponent<JALNERO.Core.Tactical.Tutorial.TutorialElement>();
            // A build queue row's click promotes its order; the cancel button on it, and on the current build's slot, cancels it.
            JALNERO.UI.Tactical.ShipBuild.BuildManagerUIController yard = queues.queueItemTemplate;
            yard.currentItemTemplate.isDisplayedItem = true;
            foreach (JALNERO.UI.Tactical.ShipBuild.BuildQueueUIItem row in new[] { yard.buildQueueItemTemplate, yard.currentItemTemplate })
                row.cancelButton.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(row.clickCancel);
            yard.buildQueueItemTemplate.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(yard.buildQueueItemTemplate.clickPromote);
        }

        /// <summary>
        /// A hangar row of the carrier panel: its squadron button, with the row's own tutorial tag (a click selects the
        /// launched squadron or opens the docked-actions menu, a right click cancels its build), the menu's launch and
        /// retire buttons, and, shown while the slot is empty, its build button and the change button that opens the
        /// row's fighter list.
        /// </summary>
        static void hangarRow(JALNERO.UI.Tactical.CarrierManager.HangarItem row)
        {
            GameObject squadronButton = Wiring.node("squadronButton", row.aliveState);
            squadronButton.AddComponent<JALNERO.UI.Tactical.CarrierManager.SquadronButtonHandler>().hangarItem = row;
            row.tutorialElement = squadronButton.AddComponent<JALNERO.Core.Tactical.Tutorial.TutorialElement>();
            button(row.dockedActionsMenu.gameObject, "launchButton", "Launch", true, row.dockedActionsMenu.launchButtonClick);
            button(row.dockedActionsMenu.gameObject, "retireButton", "Retire", true, row.dockedActionsMenu.retireButtonClick);
            JALNERO.UI.Tactical.CarrierManager.HangarItemBuildController build = row.hangarItemBuildController;
            build.transform.SetParent(row.destroyedState.transform, false);
            build.buildButton.onClick.AddPersistentListener(build.buildButtonHandler);
            button(build.gameObject, "changeButton", "Change", true, build.changeButtonHandler);
            // Its fighter list picks a fighter for this slot alone: it has no equip-all parts.
            JALNERO.UI.Common.FighterBuildList.FighterBuildListItem item = build.fighterBuildListController.fighterBuildListItemTemplate;
            foreach (string part in new[] { "equipAllContainer", "equipAllButton", "equipAllCost", "equipAllCostIcon" })
            {
                FieldInfo field = item.GetType().GetField(part);
                UnityEngine.Object.DestroyImmediate(Manager.objectOf(field.GetValue(item)));
                field.SetValue(item, null);
                Wiring.leftEmptyOn.Add((item, part));
            }
            Manager.fighterList(build.fighterBuildListController);
        }

        /// <summary>
        /// The end-of-battle overlay: its background, the victory and defeat texts, and the
        /// continue, load and restart buttons, all off until the mission ends.
        /// </summary>
        static void endScreen(GameObject root)
        {
            Component overlay = root.GetComponentInChildren(game("Assets.Script.Fleet.UI.Tactical.VictoryStateUIController"), true);
            Wiring.set(overlay, "background", Wiring.node("background", overlay.gameObject, false));
            Wiring.set(overlay, "victoryText", label(Wiring.node("victoryText", overlay.gameObject, false), "Victory"));
            Wiring.set(overlay, "defeatText", label(Wiring.node("defeatText", overlay.gameObject, false), "Defeat"));
            GameObject buttons = Wiring.node("buttonsContainer", overlay.gameObject, false);
            Wiring.set(overlay, "buttonsContainer", buttons);
            Wiring.set(overlay, "continueButton", button(buttons, "continueButton", "Continue", false, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), overlay, "returnToManager")));
            Wiring.set(overlay, "loadButton", button(buttons, "loadButton", "Load", false, () => JALNERO.Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().loadAutosave()));
            Wiring.set(overlay, "restartButton", button(buttons, "restartButton", "Restart", false, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), overlay, "restartMission")));
        }

        /// <summary>The withdraw button, shown once the player has no ship left to fight, and its countdown with a cancel button.</summary>
        static void withdraw(GameObject root)
        {
            Assets.Script.Fleet.Game.Tactical.WithdrawController withdraw = root.GetComponentInChildren<Assets.Script.Fleet.Game.Tactical.WithdrawController>(true);
            withdraw.withdrawContainer = Wiring.node("withdrawContainer", withdraw.gameObject);
            button(withdraw.withdrawContainer, "withdrawButton", "Withdraw", true, withdraw.withdrawButtonHandler);
            withdraw.withdrawCancelContainer = Wiring.node("withdrawCancelContainer", withdraw.gameObject, false);
            button(withdraw.withdrawCancelContainer, "withdrawCancelButton", "Cancel", true, withdraw.withdrawCancelHandler);
            withdraw.withdrawCancelCounter = Wiring.add<TMPro.TextMeshProUGUI>("withdrawCancelCounter", withdraw.withdrawCancelContainer);
        }

        static GameObject button(GameObject parent, string name, string text, bool active, UnityAction onClick)
        {
            GameObject go = Wiring.node(name, parent, active);
            go.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(onClick);
            label(Wiring.node("label", go), text);
            return go;
        }

        static GameObject label(GameObject go, string text)
        {
            go.AddComponent<TMPro.TextMeshProUGUI>().text = text;
            return go;
        }

        static bool template(MonoBehaviour owner, string field, Type component)
        {
            FieldInfo f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            GameObject current = f.GetValue(owner) as GameObject;
            if (current != null && current.GetComponent(component) != null)
                return false;
            if (current != null)
                UnityEngine.Object.DestroyImmediate(current);
            GameObject made = Wiring.node(field, owner.gameObject, false);
            made.AddComponent(component);
            f.SetValue(owner, made);
            return true;
        }
    }
}
