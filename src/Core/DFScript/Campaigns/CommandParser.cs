/*
 * Executes one campaign command against the game state and the campaign's condition tables. parse
 * first fills unset parameters from the command pool, then switches on the command name and reads
 * each parameter as a string, parsing numbers, booleans and enum names from it. Each case changes
 * factions, ships, star systems, tech or objectives, or raises supervisor events. Whatever the
 * case does, each afterExecute output is then handed to Campaign.nodeDispatcher, which can run
 * further commands or toggle conditions. Failed star system, item group and tech lookups are
 * logged, while unknown enum names and unknown condition refNames throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState;
using JALNERO.Core.Data;
using static JALNERO.Core.Data.DFScript.DFScriptController;
using JALNERO.Console;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.Core.Supervisor;
using JALNERO.Core.DFScript.Campaigns.Conditions;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.DFScript.Campaigns.Commands;
using JALNERO.Core.DFScript.Missions;
using JALNERO.UI.CampaignManager.Starmap.Hubs;

namespace JALNERO.Core.DFScript.Campaigns
{
    public class CommandParser
    {
        /// <summary>
        /// The campaign whose tables, data and game state every command reads and changes.
        /// </summary>
        Campaign campaign;
        public CommandParser(Campaign campaign)
        {
            this.campaign = campaign;
        }
        /// <summary>
        /// Parameter defaults are filled in place on commandData before any value is read, so each
        /// getValue below sees pool values for fields the command left unset.
        /// </summary>
        public void parse(CommandData commandData)
        {
            CommandInfo.fillUnspecifiedFields(commandData, campaign.campaignData.getCommandPool());

            // Exact, case-sensitive match on the command name; a name matching no case does
            // nothing here but still reaches the afterExecute loop.
            switch (commandData.command)
            {
                case "ActivateObjective":
                    {
                        // An unknown refName throws KeyNotFoundException. This is the same
                        // activation nodeDispatcher performs for an "activate" input.
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        ((ICampaignCondition)campaign.objectives[refName]).activate(false);
                        break;
                    }
                case "AddShips":
                    {
                        // A missing or non-numeric faction parameter falls back to faction id 0,
                        // as in every case below that reads one.
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        Faction faction = ((Faction)campaign.state.factionStates.factionDataCollection.getById(factionId));
                        StarSystem location = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("location"));
                        ItemGroupData itemGroupData = campaign.campaignData.GetItemGroupData(commandData.parameterData.getValue("itemGroup"));
                        // If either lookup fails, the error is logged and no ships are added;
                        // afterExecute outputs still run, since break only leaves the switch.
                        if (location is null || itemGroupData is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("AddShips: failed - unable to find location with refName " + commandData.parameterData.getValue("location") + " or item group with refName " + commandData.parameterData.getValue("itemGroup") + ".");
                            break;
                        }
                        // Each group entry creates count ships of its preset at the location, each
                        // set Active. Example: entries with counts 2 and 3 create five ships.
                        for (int itemIndex = 0; itemIndex < itemGroupData.items.Count; itemIndex++)
                        {
                            for (int n = 0; n < itemGroupData.items[itemIndex].count; n++)
                            {
                                ShipStock newShip = new ShipStock(itemGroupData.items[itemIndex].shipPresetData, faction, location, campaign.state, "", false);
                                newShip.setStatus(StockItemStatus.Active);
                            }
                        }
                        // A single arrival event for the faction's fleet at the location, raised
                        // after all ships exist.
                        Service<SupervisorService>.GetInstance().events.FireStarmapArrive(location.GetFleet(faction), null, location);
                        break;
                    }
                case "AddFactionFunds":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        // A missing or unparsable amount becomes 0, so the faction's funds are
                        // left unchanged instead of the command failing.
                        if (!int.TryParse(commandData.parameterData.getValue("amount"), out int amount)) amount = 0;
                        campaign.state.factionStates.addToFunds(factionId, amount);
                        break;
                    }
                case "AddFactionProtomatter":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        // Same parsing as AddFactionFunds, with the amount added to protomatter.
                        if (!int.TryParse(commandData.parameterData.getValue("amount"), out int amount)) amount = 0;
                        campaign.state.factionStates.addToProtomatter(factionId, amount);
                        break;
                    }
                case "AddFactionResearch":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        // Same parsing again, with the amount added to research.
                        if (!int.TryParse(commandData.parameterData.getValue("amount"), out int amount)) amount = 0;
                        campaign.state.factionStates.addToResearch(factionId, amount);
                        break;
                    }

                 case "ChangeFactionAIValue":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        // Each of the three chances is parsed and applied on its own. A missing
                        // value becomes 0 with relative false and is still passed to its setter,
                        // so all three setters run on every call.
                        if (!float.TryParse(commandData.parameterData.getValue("aiMovementChance"), out float aiMovementChance)) aiMovementChance = 0;
                        if (!bool.TryParse(commandData.parameterData.getValue("aiMovementChanceRelative"), out bool aiMovementChanceRelative)) aiMovementChanceRelative = false;
                        campaign.state.factionStates.setAiMovementChance(factionId, aiMovementChance, aiMovementChanceRelative);

                        if (!float.TryParse(commandData.parameterData.getValue("aiStationBuildChance"), out float aiStationBuildChance)) aiStationBuildChance = 0;
                        if (!bool.TryParse(commandData.parameterData.getValue("aiStationBuildChanceRelative"), out bool aiStationBuildChanceRelative)) aiStationBuildChanceRelative = false;
                        campaign.state.factionStates.setAiStationBuildChance(factionId, aiStationBuildChance, aiStationBuildChanceRelative);

                        if (!float.TryParse(commandData.parameterData.getValue("aiShipBuildChance"), out float aiShipBuildChance)) aiShipBuildChance = 0;
                        if (!bool.TryParse(commandData.parameterData.getValue("aiShipBuildChanceRelative"), out bool aiShipBuildChanceRelative)) aiShipBuildChanceRelative = false;
                        campaign.state.factionStates.setAiShipBuildChance(factionId, aiShipBuildChance, aiShipBuildChanceRelative);

                        break;
                    }
                case "DeactivateObjective":
                    {
                        // An unknown refName throws KeyNotFoundException.
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        ((ICampaignCondition)campaign.objectives[refName]).deactivate(false);
                        break;
                    }
                case "ActivateTrigger":
                    {
                        // Looks in the trigger table, not among objectives; an unknown refName
                        // throws KeyNotFoundException.
                        string refName = commandData.parameterData.getValue("campaignTrigger");
                        ((ICampaignCondition)campaign.triggers[refName]).activate(false);
                        break;
                    }
                case "DeactivateTrigger":
                    {
                        string refName = commandData.parameterData.getValue("campaignTrigger");
                        ((ICampaignCondition)campaign.triggers[refName]).deactivate(false);
                        break;
                    }
                case "AddToMustCompleteObjectives":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        // Campaign re-evaluates the overall state right after the add.
                        campaign.addToMustCompleteObjectives(refName);
                        break;
                    }
                case "RemoveFromMustCompleteObjectives":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        // Campaign re-evaluates after the removal as well.
                        campaign.removeFromMustCompleteObjectives(refName);
                        break;
                    }
                case "AddToMustNotFailObjectives":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        campaign.addToMustNotFailObjectives(refName);
                        break;
                    }
                case "RemoveFromMustNotFailObjectives":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        // Campaign does not re-evaluate after this removal.
                        campaign.removeFromMustNotFailObjectives(refName);
                        break;
                    }
                case "CampaignMessage":
                    {
                        // The whole command data goes with the event, so listeners read the
                        // message parameters from it.
                        Service<SupervisorService>.GetInstance().events.FireCampaignMessage(campaign, commandData);
                        break;
                    }
                case "CampaignPopUpMessage":
                    {
                        Service<SupervisorService>.GetInstance().events.FireCampaignModalChange(ModalManager.ModalTypes.PopUpMessage, new CampaignPopUpMessageArgs()
                        {
                            campaign = campaign,
                            campaignPopUpMessageData = commandData
                        });
                        break;
                    }
                case "CompleteObjective":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        // Sets the completion state directly, whether or not the objective is
                        // active; an unknown refName throws.
                        campaign.objectives[refName].setConditionCompletionState(ConditionCompletionState.Complete);
                        break;
                    }
                case "FailObjective":
                    {
                        string refName = commandData.parameterData.getValue("campaignObjective");
                        campaign.objectives[refName].setConditionCompletionState(ConditionCompletionState.Failed);
                        break;
                    }
                case "MoveShips":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        Faction faction = ((Faction)campaign.state.factionStates.factionDataCollection.getById(factionId));
                        StarSystem sourceStarSystem = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("sourceStarSystem"));
                        StarSystem destinationStarSystem = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("destinationStarSystem"));
                        // Enum.Parse runs before any null check and is case-sensitive, so a
                        // missing or unknown status name throws and nothing is moved.
                        ShipStarmapStatus newStatus = (ShipStarmapStatus) Enum.Parse(typeof(ShipStarmapStatus), commandData.parameterData.getValue("status"));

                        // fleets is null when the source system was not found; the check below
                        // keeps it from being iterated in that case.
                        List<StarFleet> fleets = sourceStarSystem?.GetFleets(faction);
                        Path path = Path.createPath(sourceStarSystem, destinationStarSystem, faction);
                        // A path and both systems must all be present for any move; otherwise the
                        // error is logged.
                        if (path != null && sourceStarSystem != null && destinationStarSystem != null)
                        {
                            for (int i = 0; i < fleets.Count; i++)
                            {
                                // Fleets that cannot enter hyperspace stay in the source system.
                                if (fleets[i].CanHyperspace())
                                {
                                    // Through the second-to-last path node, so the fleet and its
                                    // ships are recorded as arriving from the neighbouring system
                                    // along the route.
                                    fleets[i].SetLocation((StarSystem)path.nodes[path.nodes.Count - 2], true);
                                    fleets[i].SetLocation(destinationStarSystem, true);
                                    // Only NormalSpace and Hyperspace set a fleet status here; any
                                    // other value leaves the status untouched by this switch.
                                    switch (newStatus)
                                    {
                                        case ShipStarmapStatus.NormalSpace:
                                            fleets[i].SetStatus(StockItemStatus.Active);
                                            break;
                                        case ShipStarmapStatus.Hyperspace:
                                            fleets[i].SetStatus(StockItemStatus.Hyperspace);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            }
                        }
                        else
                        {
                            Service<ConsoleController>.GetInstance().logError("MoveShips: failed - unable to move fleets from " + sourceStarSystem?.name + " to " + destinationStarSystem?.name + ". No valid path.");
                        }

                        // Both hub-change events fire even when the move failed, with a null
                        // argument for a system that was not found.
                        Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(sourceStarSystem);
                        Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(destinationStarSystem);

                        break;
                    }
                case "SelectHub":
                    {
                        // Forces a left click on the hub's tutorial element, named by
                        // Hub.tutorialTagPrefix followed by the hub parameter.
                        Service<SupervisorService>.GetInstance().events.FireTutorialElementForceClick(Hub.tutorialTagPrefix + commandData.parameterData.getValue("hub"), PointerEventData.InputButton.Left);
                        break;
                    }
                case "SetDefaultLoadout":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        ItemGroupData itemGroupData = campaign.campaignData.GetItemGroupData(commandData.parameterData.getValue("itemGroup"));
                        if(itemGroupData is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SetDefaultLoadout: failed - unable to find item group with refName " + commandData.parameterData.getValue("itemGroup") + ".");
                            break;
                        }
                        // getFullList flattens the group into presets, and each preset gets a
                        // default loadout for the faction.
                        List<ShipPresetData> flatItemGroup = itemGroupData.getFullList();
                        for (int itemIndex = 0; itemIndex < flatItemGroup.Count; itemIndex++)
                        {
                            campaign.state.loadoutManager.SetDefaultLoadout(flatItemGroup[itemIndex], campaign.state.factionStates.factionDataCollection.getById(factionId));
                        }
                        break;
                    }
                case "SetHangarMode":
                    {
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        // An unknown defaultHangarMode name makes Enum.Parse throw before the
                        // faction is changed.
                        HangarLaunchMode newHangarLaunchMode = (HangarLaunchMode)Enum.Parse(typeof(HangarLaunchMode), commandData.parameterData.getValue("defaultHangarMode"));
                        campaign.state.factionStates.SetDefaultHangarLaunchMode(factionId, newHangarLaunchMode);
                        break;
                    }
                case "SetFaction":
                    {
                        StarSystem starSystem = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("location"));
                        if (starSystem is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SetFaction: failed - unable to find location with refName " + commandData.parameterData.getValue("location") + ".");
                            break;
                        }
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        Faction faction = ((Faction)campaign.state.factionStates.factionDataCollection.getById(factionId));

                        // Ships belonging to the world faction keep it; every other ship in the
                        // returned list is given the target faction.
                        List<ShipStock> ships = starSystem.GetAllShips(faction, false);
                        for (int i = 0; i < ships.Count; i++)
                        {
                            if (ships[i].getFaction() != campaign.state.factionStates.worldFaction)
                            {
                                ships[i].setFaction(faction);
                            }
                        }
                        break;
                    }
                case "SetLocationAccessible":
                    {
                        StarSystem system = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("location"));
                        if (system is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SetLocationAccessible: failed - unable to find location with refName " + commandData.parameterData.getValue("location") + ".");
                            break;
                        }
                        // A missing or unparsable value means accessible; the hub-change event is
                        // then raised for the system.
                        if (!bool.TryParse(commandData.parameterData.getValue("accessible"), out bool state)) state = true;
                        system.SetAccessible(state);
                        Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(system);
                        break;
                    }
                case "SetLocationVisible":
                    {
                        StarSystem system = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("location"));
                        if (system is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SetLocationVisible: failed - unable to find location with refName " + commandData.parameterData.getValue("location") + ".");
                            break;
                        }
                        // A missing or unparsable value means visible.
                        if (!bool.TryParse(commandData.parameterData.getValue("visible"), out bool state)) state = true;
                        system.SetVisible(state);
                        Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(system);
                        break;
                    }
                case "SetTechUnlockState":
                    {
                        // The tech is found through GameDataGlobal by refName, not through the
                        // campaign package.
                        GameDataGlobal tech = GameDataGlobal.findTech(commandData.parameterData.getValue("tech"));
                        if (tech is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SetTechUnlockState: failed - unable to find tech with refName " + commandData.parameterData.getValue("tech") + ".");
                            break;
                        }
                        // A missing or unparsable unlocked value means unlock.
                        if (!bool.TryParse(commandData.parameterData.getValue("unlocked"), out bool state)) state = true;
                        if (!int.TryParse(commandData.parameterData.getValue("faction"), out int factionId)) factionId = 0;
                        if (state)
                        {
                            campaign.state.tech.Unlock(((Faction)campaign.state.factionStates.factionDataCollection.getById(factionId)), tech);
                        }
                        else
                        {
                            campaign.state.tech.Lock(((Faction)campaign.state.factionStates.factionDataCollection.getById(factionId)), tech);
                        }
                        break;
                    }
                case "SpawnMission":
                    {
                        StarSystem system = campaign.state.starMap.findByRefName(commandData.parameterData.getValue("starSystem"));
                        // An unknown starSystem refName is logged and the mission is not spawned.
                        if (system is null)
                        {
                            Service<ConsoleController>.GetInstance().logError("SpawnMission: failed - unable to find star system with refName " + commandData.parameterData.getValue("starSystem") + ".");
                            break;
                        }
                        // findMission's result goes to SetMission as returned; only the star
                        // system is checked.
                        system.SetMission(campaign.campaignPackage.findMission(commandData.parameterData.getValue("mission")));
                        Service<SupervisorService>.GetInstance().events.FireStarmapHubChange(system);
                        break;
                    }
                case "TutorialElementForceClick":
                    {
                        string elementName = commandData.parameterData.getValue("elementName");
                        // Enum.Parse needs an InputButton member name such as Left, Right or
                        // Middle; any other name throws.
                        PointerEventData.InputButton button = (PointerEventData.InputButton)Enum.Parse(typeof(PointerEventData.InputButton), commandData.parameterData.getValue("mouseButton"));
                        Service<SupervisorService>.GetInstance().events.FireTutorialElementForceClick(elementName, button);
                        break;
                    }
                case "TutorialSetElementHighlight":
                    {
                        TutorialElementType targetType = (TutorialElementType)Enum.Parse(typeof(TutorialElementType), commandData.parameterData.getValue("targetType"));
                        // A target type other than TutorialElementTag or Hub sends an empty name to the
                        // highlight event.
                        string elementToFind = "";
                        switch (targetType)
                        {
                            case TutorialElementType.TutorialElementTag:
                                elementToFind = commandData.parameterData.getValue("elementName");
                                break;
                            case TutorialElementType.Hub:
                                elementToFind = Hub.tutorialTagPrefix + commandData.parameterData.getValue("starSystem");
                                break;
                            default:
                                break;
                        }
                        // highlighted defaults to false, and clearOnTrigger is passed on as its
                        // raw string.
                        if (!bool.TryParse(commandData.parameterData.getValue("highlighted"), out bool state)) state = false;
                        Service<SupervisorService>.GetInstance().events.FireTutorialElementHighlight(elementToFind, state, commandData.parameterData.getValue("clearOnTrigger"));
                        break;
                    }
                case "TutorialSetElementVisibility":
                    {
                        string elementName = commandData.parameterData.getValue("elementName");
                        // visibility defaults to false, so an omitted or unparsable value sends
                        // false.
                        if (!bool.TryParse(commandData.parameterData.getValue("visibility"), out bool state)) state = false;
                        Service<SupervisorService>.GetInstance().events.FireTutorialElementVisiblity(elementName, state);
                        break;
                    }
                case "TutorialSetGuidedMode":
                    {
                        // guidedMode defaults to false when it is missing or unparsable.
                        if (!bool.TryParse(commandData.parameterData.getValue("guidedMode"), out bool state)) state = false;
                        Service<SupervisorService>.GetInstance().events.FireTutorialSetGuidedMode(state);
                        break;
                    }
                case "TutorialMessage":
                    {
                        // Sends the campaign and command data together, as CampaignMessage does,
                        // but on the tutorial message event.
                        Service<SupervisorService>.GetInstance().events.FireCampaignTutorialMessage(campaign, commandData);
                        break;
                    }
            }
            // Runs after every case, including unknown command names and early breaks after a
            // logged failure, in list order. Each output may run further commands through the
            // campaign's scheduler or switch conditions on or off.
            for (int afterExecuteIndex = 0; afterExecuteIndex < commandData.afterExecute.Count; afterExecuteIndex++)
            {
                campaign.nodeDispatcher(commandData.afterExecute[afterExecuteIndex]);
            }
        }
    }
}
