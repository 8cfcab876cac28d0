using System;
using System.Reflection;
using JALNERO.Core.Campaign;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Animation;
using JALNERO.UI.Buttons;
using JALNERO.UI.CampaignManager.Components.ShipHullList;
using JALNERO.UI.CampaignManager.Fitting;
using JALNERO.UI.CampaignManager.Fitting.Equipment;
using JALNERO.UI.CampaignManager.Fitting.Loadouts;
using JALNERO.UI.CampaignManager.Fitting.PortList;
using JALNERO.UI.CampaignManager.LoadoutEditor;
using JALNERO.UI.CampaignManager.Modals.BR;
using JALNERO.UI.CampaignManager.Modals.FleetSettings;
using JALNERO.UI.CampaignManager.Modals.TechTree;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.CampaignManager.Shipyard.ShipList;
using JALNERO.UI.CampaignManager.Shipyard;
using JALNERO.UI.CampaignManager.Starmap.HubData;
using JALNERO.UI.CampaignManager.Starmap.Hubs;
using JALNERO.UI.CampaignManager.Starmap.ModuleEditor;
using JALNERO.UI.CampaignManager.Starmap;
using JALNERO.UI.CampaignManager.TechTree;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Common.FighterBuildList;
using JALNERO.UI.Common;
using JALNERO.UI.Tactical.ShipList.Ship;
using JALNERO.UI.Widgets.Pagination;
using UnityEngine;
using UnityEngine.UI;
using RewardItem = JALNERO.UI.CampaignManager.Modals.RewardItem;

namespace Player
{
    /// <summary>
    /// What the manager (starmap) scene holds beyond its root behaviours: a root canvas, the item
    /// preview and fog cameras, the system panel, templates carrying the components their clones
    /// are used for (wired to their own parts, as prefabs are), and the modal screens, closed
    /// until the ModalManager opens them.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Fields holding a plain object (mostly templates) and the components the code uses it for
        /// (each template's clones).
        /// </summary>
        static readonly (Type owner, string field, Type[] components)[] parts =
        {
            (typeof(HubDataManager), "factionTemplate", new[] { typeof(FactionContainer) }),
            (typeof(FactionContainer), "factionFleetTemplate", new[] { typeof(FactionFleet) }),
            (typeof(FactionFleet), "fleetItemTemplate", new[] { typeof(FleetItem), typeof(FleetItemDragHandler) }),
            (typeof(FactionContainer), "factionName", new[] { typeof(TextPrinter) }),
            (typeof(MissionRecommendationInfo), "recommendedItemTemplate", new[] { typeof(RecommendedItemInfo) }),
            (typeof(MissionRewardInfo), "rewardItemTemplate", new[] { typeof(RewardItemInfo) }),
            (typeof(JALNERO.UI.CampaignManager.Starmap.ModuleEditor.ModuleList), "moduleTemplate", new[] { typeof(ConfigurableButton), typeof(PortContentsDisplay) }),
            (typeof(AvailableModuleList), "moduleTemplate", new[] { typeof(ConfigurableButton) }),
            (typeof(ShipyardShipList), "shipListItemTemplate", new[] { typeof(ShipButtonLarge) }),
            (typeof(ShipHullListController), "shipListItemTemplate", new[] { typeof(ShipButtonLarge) }),
            (typeof(ManagerController).Assembly.GetType("JALNERO.UI.CampaignManager.Fitting.ShipList.FittingShipList"), "shipListItemTemplate", new[] { typeof(ShipButtonLarge) }),
            (typeof(PortList), "portListItemTemplateTurret", new[] { typeof(PortButton) }),
            (typeof(PortList), "portListItemTemplateModule", new[] { typeof(PortButton) }),
            (typeof(EquipmentList), "turretListItemTemplate", new[] { typeof(EquipmentButton) }),
            (typeof(BattleReportUI), "shipListItemTemplate", new[] { typeof(BattleReportShipItem) }),
            (typeof(MissionReportUI), "rewardItemTemplate", new[] { typeof(RewardItem) }),
            (typeof(SalvageReportUI), "salvageItemTemplate", new[] { typeof(RewardItem) }),
            (typeof(StatListController), "statItemTemplate", new[] { typeof(StatItem) }),
            (typeof(StatListController), "statItemTextTemplate", new[] { typeof(StatItem) }),
            (typeof(StatListController), "statItemGraphTemplate", new[] { typeof(StatItemGraph) }),
            (typeof(StatListController), "statHeaderTemplate", new[] { typeof(StatHeader) }),
            (typeof(StatListController), "statSectionHeaderTemplate", new[] { typeof(StatSectionHeader) }),
            (typeof(StatListController), "statSectionHeaderWithStatTemplate", new[] { typeof(StatSectionHeader) }),
            (typeof(PageSelector), "pageMarkerTemplate", new[] { typeof(PageMarker) }),
            (typeof(JALNERO.UI.Tactical.ShipList.Ship.StrongList), "template", new[] { typeof(AttributeListItem) }),
            (typeof(JALNERO.UI.Tactical.ShipList.Ship.ModuleList), "template", new[] { typeof(AttributeListItem) }),
            (typeof(FighterList), "template", new[] { typeof(AttributeListItem) }),
            (typeof(WeaponList), "template", new[] { typeof(AttributeListItem) }),
            (typeof(WeaponList), "destroyedTemplate", new[] { typeof(AttributeListItem) }),
            (typeof(ShipyardController), "buildButton", new[] { typeof(TutorialElement) }),
            (typeof(ShipyardController), "purchaseConfirm_purchaseButton", new[] { typeof(TutorialElement) }),
            (typeof(BattleReportUI), "closeButton", new[] { typeof(TutorialElement) }),
            (typeof(SalvageReportUI), "closeButton", new[] { typeof(TutorialElement) }),
        };

        public static void scene(GameObject camera)
        {
            GameObject root = camera.transform.parent.gameObject;
            root.AddComponent<Canvas>();
            root.AddComponent<CanvasScaler>();
            Wiring.node("GUI Camera", root).AddComponent<Camera>().targetTexture = new RenderTexture(1, 1, 24);
            GameObject fog = Wiring.node("Fog Camera", root);
            fog.tag = "FogOverlayCamera";
            fog.AddComponent<Camera>();

            StarmapUI starmap = root.GetComponentInChildren<StarmapUI>(true);
            starmap.hubTemplate = Wiring.add<Hub>("hubTemplate", starmap.gameObject, false).gameObject;
            starmap.background = Wiring.add<Image>("background", starmap.gameObject).gameObject;
            HubDataManager hubData = Wiring.add<HubDataManager>("hubDataContainer", starmap.gameObject);
            starmap.hubDataContainer = hubData.gameObject;
            // The system panel's station section shows its own build progress, apart from the shipyard screen's.
            hubData.stationController = Wiring.add<StationController>("stationController", hubData.gameObject);
            hubData.stationController.underConstructionController = Wiring.add<UnderConstructionController>("underConstructionController", hubData.stationController.gameObject);
            hubData.stationController.stationUnderConstructionController = Wiring.add<UnderConstructionController>("stationUnderConstructionController", hubData.stationController.gameObject);
            hubData.stationController.underConstructionController.amInShipyardScreen = false;
            hubData.stationController.stationUnderConstructionController.amInShipyardScreen = false;

            // The modal screens first, so that the panels' references to their parts find them.
            Wiring.fill(root.GetComponentInChildren<ModalManager>(true).gameObject);
            Wiring.fill(root);
            // The station's build progress sits in the section shown while an order is under way, the station's own in its building section.
            hubData.stationController.underConstructionController.transform.SetParent(hubData.stationController.yesConstruction.transform, false);
            hubData.stationController.stationUnderConstructionController.transform.SetParent(hubData.stationController.buildingStationContainer.transform, false);
            // The end-turn button ends the turn; the network status icon shows (PlayBackwards) and hides (Play) by scaling.
            root.GetComponentInChildren<JALNERO.UI.CampaignManager.TurnButtonController>(true).turnButton.onClick.AddPersistentListener(root.GetComponentInChildren<ManagerController>(true).turnButtonHandler);
            ScaleChange iconAnimation = starmap.networkStatusIconTemplate.gameObject.AddComponent<ScaleChange>();
            iconAnimation.startSize = Vector3.one;
            iconAnimation.endSize = Vector3.zero;
            iconAnimation.setInactiveAtEnd = true;
            // Parts each modal, screen and hangar row has of its own, not shared with another's.
            ModalManager modals = root.GetComponentInChildren<ModalManager>(true);
            foreach (FieldInfo modal in typeof(ModalManager).GetFields())
                if (typeof(MonoBehaviour).IsAssignableFrom(modal.FieldType) && modal.FieldType != typeof(ManagerController))
                    own(modals, modal.Name);
            own(root.GetComponentInChildren<ManagerController>(true).loadoutSelectorController, "hangarItemListController");
            // The outfitting screen: the loadout selector beside the list of ships fittable at the managed system.
            LoadoutSelectorController selector = root.GetComponentInChildren<ManagerController>(true).loadoutSelectorController;
            own(selector, "loadoutListController");
            Wiring.fill(Wiring.node("fittingShipList", selector.gameObject).AddComponent(typeof(ManagerController).Assembly.GetType("JALNERO.UI.CampaignManager.Fitting.ShipList.FittingShipList")).gameObject);
            // Each hangar slot's change button opens its own fighter list.
            foreach (HangarItemController row in root.GetComponentsInChildren<HangarItemController>(true))
            {
                own(row, "fighterBuildListController");
                button("changeButton", row.gameObject, row.changeButtonHandler);
                fighterList(row.fighterBuildListController);
            }
            for (bool added = true; added; )
            {
                added = false;
                foreach (MonoBehaviour owner in root.GetComponentsInChildren<MonoBehaviour>(true))
                    foreach (var t in parts)
                        if (t.owner.IsInstanceOfType(owner) && objectOf(owner.GetType().GetField(t.field).GetValue(owner)) is GameObject template && template.GetComponent(t.components[0]) == null)
                        {
                            foreach (Type component in t.components)
                                template.AddComponent(component);
                            linkToParts(template, false);
                            Wiring.fill(template);
                            added = true;
                        }
            }

            // Templates made for a component field got blank parts of their own where the prefab
            // points at the template's parts.
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0)
                    linkToParts(t.gameObject, true);

            // The hull list offers the unlocked hulls to the loadout editor.
            foreach (ShipHullListController hullList in root.GetComponentsInChildren<ShipHullListController>(true))
            {
                hullList.dataSource = hullList.gameObject.AddComponent<LoadoutShipListDataSource>();
                hullList.loadoutEditorController = root.GetComponentInChildren<ModalManager>(true).loadoutEditorController.gameObject;
            }
            // Ship buttons, tech tree items and equipment are addressed by the tutorial tag on their own object.
            foreach (ShipButtonLarge shipButton in root.GetComponentsInChildren<ShipButtonLarge>(true))
                if (shipButton.GetComponent<TutorialElement>() == null)
                    shipButton.gameObject.AddComponent<TutorialElement>();
            foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                FieldInfo tag = part.GetType().GetField("tutorialElement");
                if (tag != null && tag.FieldType == typeof(TutorialElement))
                    tag.SetValue(part, part.GetComponent<TutorialElement>() ?? part.gameObject.AddComponent<TutorialElement>());
            }

            foreach (MonoBehaviour modal in new MonoBehaviour[] { modals.battleReportController, modals.shipyardController,
                modals.missionInfoController, modals.techTreeController, modals.loadoutEditorController, modals.turnProcessingController,
                modals.popUpMessageController, modals.fleetSettingsController, modals.reverseEngineeringController, modals.hangarFittingListController })
                modal.gameObject.SetActive(false);
            selector.gameObject.SetActive(false);
            // The station's fitting link opens the outfitting screen on the selected system.
            hubData.stationController.stationFittingLink.onClick.AddPersistentListener(hubData.stationController.outfittingButtonPressed);
            hubData.stationController.stationFittingLink.onClick.AddPersistentListener(() => selector.gameObject.SetActive(true));

            // The system panel's mission summary opens the mission screen, whose buttons launch or auto-resolve the battle.
            MissionMiniInfoController missionMini = hubData.missionMiniInfoController;
            missionMini.missionButton.AddComponent<Button>().onClick.AddPersistentListener(missionMini.viewDetails);
            missionMini.battleButton.AddComponent<Button>().onClick.AddPersistentListener(missionMini.viewDetails);
            MissionInfoController missionInfo = modals.missionInfoController;
            foreach (GameObject launch in new[] { missionInfo.startMissionButton, missionInfo.startBattleButton, missionInfo.autoResolveButton })
                launch.transform.SetParent(missionInfo.buttonsContainer.transform, false);
            missionInfo.startMissionButton.AddComponent<Button>().onClick.AddPersistentListener(missionInfo.launchMission);
            missionInfo.startBattleButton.AddComponent<Button>().onClick.AddPersistentListener(missionInfo.launchMission);
            missionInfo.autoResolveButton.AddComponent<Button>().onClick.AddPersistentListener(missionInfo.autoResolveBattle);

            // The battle report's pages: the mission report on to the battle report, back to it, on to the salvage
            // (its boxes revealed), and closed.
            BattleReportController report = modals.battleReportController;
            button("nextButton", report.missionReport.gameObject, report.showBattleReport);
            report.battleReport.backButton.AddComponent<Button>().onClick.AddPersistentListener(report.showMissionReport);
            report.battleReport.nextButton.AddComponent<Button>().onClick.AddPersistentListener(report.showSalvageReport);
            report.battleReport.closeButton.AddComponent<Button>().onClick.AddPersistentListener(modals.close);
            report.salvageReport.revealAllButton.AddComponent<Button>().onClick.AddPersistentListener(report.salvageReport.revealAll);
            report.salvageReport.closeButton.AddComponent<Button>().onClick.AddPersistentListener(modals.close);

            // The buttons of the screens' confirm steps, shown with their dialogs, as the scene wires them.
            TechTreeController techTree = modals.techTreeController;
            button("researchConfirmButton", techTree.confirmDialogContainer, techTree.TechTreeItemConfirm);
            ShipyardController yard = modals.shipyardController;
            yard.buildButton.transform.SetParent(yard.buttonContainer.transform, false);
            yard.buildButton.onClick.AddPersistentListener(yard.showPurchaseConfirm);
            yard.purchaseConfirm.SetActive(false);
            yard.purchaseConfirm_actions.transform.SetParent(yard.purchaseConfirm.transform, false);
            yard.purchaseConfirm_purchaseButton.transform.SetParent(yard.purchaseConfirm_actions.transform, false);
            yard.purchaseConfirm_purchaseButton.AddComponent<Button>().onClick.AddPersistentListener(yard.doPurchase);
            LoadoutEditorController editor = modals.loadoutEditorController;
            button("openLoadoutsButton", editor.gameObject, () => editor.loadoutListController.gameObject.SetActive(true));
            editor.loadoutListController.createButton.AddComponent<Button>().onClick.AddPersistentListener(editor.loadoutListController.createNewBlank);
            button("saveLoadoutButton", editor.gameObject, editor.saveLoadout);
            // A loadout entry is a button showing the loadout's name; the design's name field renames it on submit; the
            // hull button opens the hull list again.
            foreach (LoadoutListController list in root.GetComponentsInChildren<LoadoutListController>(true))
            {
                UnityEngine.Object.DestroyImmediate(list.loadoutButtonTemplate.ourButton.gameObject);
                list.loadoutButtonTemplate.ourButton = list.loadoutButtonTemplate.gameObject.AddComponent<Button>();
                list.loadoutButtonTemplate.ourButton.onClick.AddPersistentListener(list.loadoutButtonTemplate.selectLoadout);
            }
            editor.nameField.onSubmit.AddPersistentListener(name => editor.setSelectedLoadoutName());
            editor.hullButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(() => editor.shipHullListController.gameObject.SetActive(true));
            // Each fleet row's select box (its check inside it), settings button, and name, which opens the name
            // field; the field's end of edit renames the fleet.
            FactionFleet fleetRow = hubData.factionTemplate.GetComponent<FactionContainer>().factionFleetTemplate.GetComponent<FactionFleet>();
            fleetRow.selectedCheck.transform.SetParent(fleetRow.checkBox.transform, false);
            fleetRow.checkBox.AddComponent<Button>().onClick.AddPersistentListener(fleetRow.checkboxClick);
            fleetRow.fleetManagerButton.AddComponent<Button>().onClick.AddPersistentListener(fleetRow.FleetManagerButtonHandler);
            fleetRow.fleetName.gameObject.AddComponent<Button>().onClick.AddPersistentListener(fleetRow.activateEditField);
            fleetRow.fleetNameField.onEndEdit.AddPersistentListener(fleetRow.endEdit);
            // Each ship row's refit and reverse-engineer buttons (the latter in its panel, its confirm in its dialog).
            ShipRow shipRow = modals.fleetSettingsController.shipRowTemplate;
            shipRow.refitButton.AddComponent<Button>().onClick.AddPersistentListener(shipRow.RefitButtonHandler);
            shipRow.reverseEngineerButton.transform.SetParent(shipRow.reverseEngineerContainer.transform, false);
            shipRow.reverseEngineerButton.AddComponent<Button>().onClick.AddPersistentListener(shipRow.ReverseEngineerButtonHandler);
            shipRow.reverseEngineerButtonDialog.SetActive(false);
            button("reverseEngineerConfirmButton", shipRow.reverseEngineerButtonDialog, shipRow.ReverseEngineerButtonConfirmHandler);
            // Its promote, upgrade and scrap buttons; the scrap's dialog, shut until asked, shows the value and confirms.
            shipRow.promoteButton.AddComponent<Button>().onClick.AddPersistentListener(shipRow.PromoteButtonHandler);
            shipRow.upgradeButton.AddComponent<Button>().onClick.AddPersistentListener(shipRow.UpgradeButtonHandler);
            shipRow.scrapButton.AddComponent<Button>().onClick.AddPersistentListener(shipRow.ScrapButtonHandler);
            shipRow.scrapButtonDialog.SetActive(false);
            shipRow.scrapConfirmValue.transform.SetParent(shipRow.scrapButtonDialog.transform, false);
            button("scrapConfirmButton", shipRow.scrapButtonDialog, shipRow.ScrapButtonConfirmHandler);
            foreach (EquipmentInfo equipment in root.GetComponentsInChildren<EquipmentInfo>(true))
            {
                equipment.addButton.onClick.AddPersistentListener(equipment.doAttachButton);
                equipment.addAllButton.onClick.AddPersistentListener(equipment.doAttachAllButton);
            }
            foreach (UnderConstructionController construction in root.GetComponentsInChildren<UnderConstructionController>(true))
                button("cancelBuildButton", construction.gameObject, construction.cancelButtonHandler);
        }

        /// <summary>A fighter list row's build button picks its fighter for the slot, its equip-all button (where the list has one) for every slot.</summary>
        public static void fighterList(FighterBuildListController list)
        {
            FighterBuildListItem item = list.fighterBuildListItemTemplate;
            item.buildButton.onClick.AddPersistentListener(item.itemClickHandler);
            if (item.equipAllContainer == null)
                return;
            item.equipAllButton.transform.SetParent(item.equipAllContainer.transform, false);
            item.equipAllButton.onClick.AddPersistentListener(item.itemClickAllHandler);
        }

        static void button(string name, GameObject parent, UnityEngine.Events.UnityAction handler)
        {
            Wiring.add<Button>(name, parent).onClick.AddPersistentListener(handler);
        }

        /// <summary>The field gets a part of its own just below owner, if it holds another object's.</summary>
        static void own(MonoBehaviour owner, string field)
        {
            FieldInfo f = owner.GetType().GetField(field);
            Component current = (Component)f.GetValue(owner);
            if (current != null && (current.transform == owner.transform || current.transform.parent == owner.transform))
                return;
            GameObject part = Wiring.node(field, owner.gameObject);
            f.SetValue(owner, part.AddComponent(f.FieldType));
            Wiring.fill(part);
        }

        public static GameObject objectOf(object value)
        {
            return value is Component component ? component.gameObject : value as GameObject;
        }

        /// <summary>
        /// As inside a prefab: a field of a template's part that names a component found on the
        /// part's object or above it (the template, the templates it sits in) points at that
        /// component; unset fields, and with replace, fields holding a blank part made below.
        /// </summary>
        static void linkToParts(GameObject template, bool replace)
        {
            foreach (MonoBehaviour part in template.GetComponentsInChildren<MonoBehaviour>(true))
                foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) || typeof(Graphic).IsAssignableFrom(field.FieldType) || typeof(Selectable).IsAssignableFrom(field.FieldType))
                        continue;
                    Component value = (Component)field.GetValue(part);
                    if (value != null && !(replace && value.transform != part.transform && value.transform.IsChildOf(part.transform)))
                        continue;
                    for (Transform t = part.transform; t != null; t = t.parent)
                    {
                        Component found = t.GetComponent(field.FieldType);
                        if (found != null && found != part)
                        {
                            field.SetValue(part, found);
                            break;
                        }
                    }
                }
        }
    }
}
