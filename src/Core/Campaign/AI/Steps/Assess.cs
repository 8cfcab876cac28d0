using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Console;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using UnityEngine;

namespace JALNERO.Core.Campaign.AI.Steps
{
  /// <summary>
  /// First step of a turn: sets the priority, the order of build steps and how much budget each
  /// step may spend.
  /// </summary>
  public class Assess : BaseStep
  {
    public Assess(StrategicAI strategicAi) : base(strategicAi)
    {
    }

    protected override IEnumerator Solve()
    {
      float startTime = Time.realtimeSinceStartup;
      // Reset first so nothing from the previous turn survives into this turn's priority or step
      // budgets.
      assessmentInfo.Reset();
      //assess generation.
      assessmentInfo.resourceProduction = strategicAi.state.factionStates.getIncomingResources(f).total;

      //If not generating any resources then get some seed funds.
      if (assessmentInfo.resourceProduction < 10 && strategicAi.state.turn > 20)
      {
        //Must use this methodto increase money as we do not assume there is a trade post
        strategicAi.state.factionStates.addToFunds(f.factionId, strategicAi.emergencyStipend, false);
        // The stipend goes in before turnStartingBudget is read, so it counts toward this turn's
        // budget.
        if (DevTools.aiLog)
        {
          ConsoleController cc = Service<ConsoleController>.GetInstance();
          cc.appendLogLine("AI not generating funds - stipend:" + strategicAi.emergencyStipend, true);
        }
        
      }
      // Read after any stipend, so the logged start budget includes it.
      assessmentInfo.turnStartingBudget = strategicAi.state.factionStates.getFunds(f.factionId);

      int enemyResources = 0;
      int ownResources = strategicAi.state.factionStates.getIncomingResources(f).total;

      foreach (FactionReference enemy in f.enemies)
      {
        //enemy arrives as the factions data, so we need to get its state.
        enemyResources += strategicAi.state.factionStates.getIncomingResources(strategicAi.state.factionStates.factionDataCollection.getById(enemy.factionId)).total;
      }

      // Enemy income is scaled by our own aiCostMultiplier, e.g. 2000 at 1.5 compares as 3000.
      enemyResources = Mathf.RoundToInt(enemyResources * f.aiCostMultiplier);

      //if we have less resource that the enemy*multiplier, or we have very little money..
      if (ownResources* strategicAi.targetResourceProductionVsEnemies < enemyResources
          || strategicAi.state.factionStates.getFunds(f.factionId) < 10000)
      {
        //.. and we have somewhere to build resources...
        if (ResourcesAvailable()
                            //.. and we don't have massive funds...
                            && strategicAi.state.factionStates.getFunds(f.factionId)
                            < 50000)
        {
          // Resources wins only when we are behind or short of money, there is somewhere to build
          // resources, and funds are under 50000.
          assessmentInfo.priority = StrategicAIManager.Priority.Resources;
        }
        else
        {
          assessmentInfo.priority = StrategicAIManager.Priority.MilitaryBuild;
        }
      }
      else
      {
        assessmentInfo.priority = StrategicAIManager.Priority.MilitaryBuild;
      }

      assessmentInfo.stepOrder.Clear();
      int remainingBudget = strategicAi.state.factionStates.getFunds(f.factionId);
      switch (assessmentInfo.priority)
      {
        case StrategicAIManager.Priority.Resources:
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildModules);
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildStations);
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildShips);

          // Counts stations with at least one free resource slot, not slots, so a station with
          // three free slots adds 1.
          int freeSlots = CountStationsWithFreeResourceSlots();
          //get max cost of the largest resource.
          int resourceCost1 = strategicAi.resourcingModules.OrderByDescending(x => x.tradeCost).First().tradeCost;
          //get max cost of the largest resource - plus compare with power cost and use whichever is larger.
          int resourceCost2 = strategicAi.powerModules.OrderByDescending(x => x.tradeCost).First().tradeCost;
          // Uses the dearer of the top resource module and top power module, so the module budget
          // covers either.
          resourceCost1 = Mathf.Max(resourceCost1, resourceCost2);
          // Capped at the funds on hand, e.g. cost 800 at multiplier 1.5 with 3 stations gives
          // 3600, but only 2000 if funds are 2000. First() throws if either module list is empty.
          assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildModules] = Mathf.Min(Mathf.RoundToInt(resourceCost1 * f.aiCostMultiplier) * freeSlots, remainingBudget);
          remainingBudget -= assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildModules];
          // Stations get whatever the modules leave; ships get no budget under this priority.
          assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildStations] = remainingBudget;
          remainingBudget = 0;
          break;
        case StrategicAIManager.Priority.MilitaryBuild:
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildShips);
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildModules);
          assessmentInfo.stepOrder.Add(StrategicAI.BuildSteps.BuildStations);
          // All funds go to ships; modules and stations have no budget under this priority.
          assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildShips] = remainingBudget;
          remainingBudget = 0;
          break;
      }

      if (DevTools.aiLog)
      {
        ConsoleController cc = Service<ConsoleController>.GetInstance();
        cc.appendLogLine(strategicAi.assessmentInfo.ToString(), true);
      }

      yield return null;
    }

    /// <summary>
    /// True when a network short on power has a neighbour that one of our fleets can reach safely
    /// to build a station, or a neighbouring station with an empty slot that takes a power module.
    /// </summary>
    public bool FixablePowerIssueExists()
    {
      List<StarSystem> systemsWithFleets = new List<StarSystem>();
      for (int i = 0; i < strategicAi.state.starMap.starSystems.Count; i++)
      {
        if (strategicAi.state.starMap.starSystems[i].GetFleets(f, true, true).Count > 0)
        {
          systemsWithFleets.Add(strategicAi.state.starMap.starSystems[i]);
        }
      }

      //Get a network of ours
      if (strategicAi.state.starMap.networkManager.cachedNetworks.ContainsKey(f))
      {
        List<NetworkManager.Network> nets = strategicAi.state.starMap.networkManager.cachedNetworks[f];
        for (int i = 0; i < nets.Count; i++)
        {
          //Check each for power deficiency
          if (nets[i].GetTotalSupply() - nets[i].GetTotalUsage() < 0)
          {
            Debug.Log("We got low power");
            //Check each for neighbours with slots
            List<StarSystem> neighbours = strategicAi.GetNetworkNeighbours(nets[i]);
            for (int j = 0; j < neighbours.Count; j++)
            {
              if (neighbours[j].SuitableForStationBuilding(f, false))
              {
                for (int k = 0; k < systemsWithFleets.Count; k++)
                {
                  // Any one reachable, safe neighbour is enough to report a fix.
                  var path = strategicAi.state.starMap.getPathTo(systemsWithFleets[k], neighbours[j], f);
                  if (path == null)
                  {
                    Debug.Log("Journey was not possible");
                  }
                  else if(strategicAi.moveShips.IsJourneySafe(f, 0, path))
                  {
                    Debug.Log("We got somewhere we can build and we can get there!");
                    return true;
                  }
                  else
                  {
                    Debug.Log("Journey is not safe");
                  }
                }
              }
            }


            //Check if there is a slot for a power module
            List<PortModuleTypes> availablePowerTypes = new List<PortModuleTypes>();
            for (int j = 0; j < strategicAi.powerModules.Count; j++)
            {
              if (!availablePowerTypes.Contains(strategicAi.powerModules[j].getModuleType()))
              {
                availablePowerTypes.Add(strategicAi.powerModules[j].getModuleType());
              }

            }

            // Counts neighbour stations, not slots, that have any empty slot accepting a power
            // module type.
            int canFixCount = 0;
            for (int j = 0; j < neighbours.Count; j++)
            {
              ShipStock st = neighbours[j].GetStation(f, false);
              if (st != null)
              {
                List<ShipData.Slot> stationSlotData = new List<ShipData.Slot>(st.getGameData<ShipData>().slots);
                //Check each module slot for a type overlap - and the "contains none, is successful"
                bool shipRepairPossible = false;
                for (int k = 0; k < stationSlotData.Count; k++)
                {
                  if (stationSlotData[k].portModuleType.Intersect(availablePowerTypes).ToList().Count > 0
                            && st.getAttachment<ModuleStock>(stationSlotData[k].slotId) == null)
                  {
                    shipRepairPossible = true;
                  }
                }

                if (shipRepairPossible)
                {
                  canFixCount++;
                }
              }
              
            }

            if (canFixCount > 0)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Cheapest check first: a free resource slot on any station is enough without looking at
    /// networks.
    /// </summary>
    public bool ResourcesAvailable()
    {
      //Base level indicator... do we have a station with free slots?
      if (CountStationsWithFreeResourceSlots() > 0)
      {
        return true;
      }
      
      //Extended level indicator do we have any resources connected to us at all?
      //So we need to see any networks our faction is in..
      if (strategicAi.state.starMap.networkManager.cachedNetworks.ContainsKey(f))
      {
        

        //For each network
        for (int j = 0; j < strategicAi.state.starMap.networkManager.cachedNetworks[f].Count; j++)
        {
          NetworkManager.Network net = strategicAi.state.starMap.networkManager.cachedNetworks[f][j];

          //Check for unmined resources in that network
          for (int i = 0; i < net.allItems.Count; i++)
          {
            //Check how many ships are in this system and it's network, and then size their available slots to determine if we have enough mining capacity
            List<ShipStock> shipsInSystemAndNetwork = net.allItems[i].location.GetAllShips(f, true);
            int miningSlotsInSystem = 0;
            for (int k = 0; k < shipsInSystemAndNetwork.Count; k++)
            {
              miningSlotsInSystem += shipsInSystemAndNetwork[k].GetResourceExtraction();
            }

            //We determine if we have ships capacity to mine here by comparing the unmined value with the mining slots.
            if (net.allItems[i].location.GetMineableItemsWithResources().Count > 0
                && miningSlotsInSystem < Mathf.RoundToInt(net.allItems[i].location.GetUnminedValue() * 0.05f)
              )
            {
              return true;
            }
          }
          //Check for (visible/undefeated) unmined neighbour systems with resources

          List<StarSystem> neighbours = strategicAi.GetNetworkNeighbours(net);
          for (int i = 0; i < neighbours.Count; i++)
          {
            // Only visible neighbours with no enemies and something left to mine count.
            if (neighbours[i].isVisibleOnStarmap && neighbours[i].HasNoEnemies(f)
                && neighbours[i].GetMineableItemsWithResources().Count > 0)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Counts stations with one or more empty slots that accept a resourcing module type; each
    /// station adds at most 1.
    /// </summary>
    private int CountStationsWithFreeResourceSlots()
    {
      List<ShipStock> shipStocks = strategicAi.GetAllStations(f);
      List<PortModuleTypes> availableModuleTypes = new List<PortModuleTypes>();
      for (int j = 0; j < strategicAi.resourcingModules.Count; j++)
      {
        if (!availableModuleTypes.Contains(strategicAi.resourcingModules[j].getModuleType()))
        {
          availableModuleTypes.Add(strategicAi.resourcingModules[j].getModuleType());
        }
      }

      int freeSlots = 0;
      for (int i = 0; i < shipStocks.Count; i++)
      {
        List<ModuleStock> existingAttachments = new List<ModuleStock>(shipStocks[i].getAllAttached<ModuleStock>().Values);
        List<ShipData.Slot> shipSlotData = new List<ShipData.Slot>(shipStocks[i].getGameData<ShipData>().slots);

        //Check each module slot for a type overlap - and the "contains none, is successful"
        bool canResource = false;
        for (int j = 0; j < shipSlotData.Count; j++)
        {
          if (shipSlotData[j].portModuleType.Intersect(availableModuleTypes).ToList().Count > 0
                          && shipStocks[i].getAttachment<ModuleStock>(shipSlotData[j].slotId) == null)
          {
            canResource = true;
          }
        }

        if (canResource)
        {
          freeSlots++;
        }
      }
      return freeSlots;
    }
  }

}
