using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Campaign.AI;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Starmap;
using JALNERO.Console;
using JALNERO.Core.Common;
using UnityEngine;

namespace JALNERO.Core.Campaign.AI.Steps
{
  /// <summary>
  /// Spends the ship budget by queuing at most one ship per idle shipyard, nearest the front line
  /// first.
  /// </summary>
  public class BuildShips : BaseStep
  {
    public BuildShips(StrategicAI strategicAi) : base(strategicAi)
    {
    }

    protected override IEnumerator Solve()
    {
      float elapsedTime = Time.realtimeSinceStartup;

      //Assess what unlocked combat units I have (fixed for now - but could be changed in contradiction to how the player deals with it)
      int budget = strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildShips];


      List<JALNERO.Core.Data.Ship.ShipData> unlockedCombatUnits = strategicAi.combatUnits.Where(x => strategicAi.state.tech.isUnlocked(f, x)).ToList();
      if (DevTools.aiLog)
      {
        ConsoleController cc = Service<ConsoleController>.GetInstance();
        cc.appendLogLine("Available combat units: " + unlockedCombatUnits.TextList(), true);
      }

      //get list of shipyards
      List<JALNERO.Core.GameState.Stock.Interfaces.IShipyard> shipyards = strategicAi.state.factionStates.factionDataCollection.getShipyards(strategicAi.state.starMap.starSystems, f, false);
      if (DevTools.aiLog)
      {
        ConsoleController cc = Service<ConsoleController>.GetInstance();
        cc.appendLogLine("Shipyard count: " + shipyards.Count, true);
      }

      //Remove orders if power gone down in system
      //Check the power station in each system that has shipyards. Count it's usage and compare to its input
      //If power is low, cancel the build orders.
      for(int i = 0; i < shipyards.Count; i++)
      {
        // Shipyards whose system has lost the power for their order get it cancelled, freeing them
        // for a new order below.
        if(shipyards[i].getBuildOrder() != null && !shipyards[i].hasEnoughPowerForBuild())
        {
          shipyards[i].cancelBuildOrder();
        }
      }

      //Assess "Value" of a shipyard. - proximity to enemy strength and home systems.
      Dictionary<IShipyard, float> shipyardsByValue = new Dictionary<IShipyard, float>();
      for (int i = 0; i < shipyards.Count; i++)
      {
        if (shipyardsByValue.ContainsKey(shipyards[i]))
        {
          // A repeat shipyard is logged and skipped, since Add would throw on the duplicate key.
          Debug.LogError("Shipyard being counted twice: [" + shipyards[i].getLocation().name + "]");
        }
        else
        {
          shipyardsByValue.Add(shipyards[i], strategicAi.GetConnectedEnemyCreditDifference(f, shipyards[i].getLocation()));
        }

        // Yields a frame once the frame time limit passes, so long lists do not stall the game.
        if (Time.realtimeSinceStartup > elapsedTime + strategicAi.maxFrameWait)
        {
          yield return null;
          elapsedTime = Time.realtimeSinceStartup;
        }
      }


      //Sort the shipyards by least friendly (by faction ratings!), e.g. the shipyard most likely to have a defensive battle
      List<KeyValuePair<IShipyard, float>> shipyardsByLeastAlliedValue = shipyardsByValue.OrderBy(kv => kv.Value).ToList();


      //Run through shipyards in order, and if we can afford any ships, pop them onto the queue
      for (int i = 0; i < shipyardsByLeastAlliedValue.Count; i++)
      {
        //There is a percentage chance to try this here _and_ inside the function. This is because if we can build nothing, we must not iterate it. This is how we prevent infinite build.
        if (UnityEngine.Random.Range(0f, 1f) < strategicAi.state.factionStates.getAiShipBuildChance(f.factionId, true))
        {
          //Skip if the shipyard already has a build order.
          shipyardsByLeastAlliedValue[i].Key.getBuildOrder();

          // Only shipyards with no current order are given one.
          if (shipyardsByLeastAlliedValue[i].Key.getBuildOrder() == null)
          {
            //Get the affordable ships I could build
            List<JALNERO.Core.Data.Ship.ShipData> buildableShips;
            if (assessmentInfo.priority == StrategicAIManager.Priority.MilitaryBuild)
            {
              buildableShips = GetAffordableBuildableShips(shipyardsByLeastAlliedValue[i].Key, unlockedCombatUnits,
                  budget);
            }
            else if (assessmentInfo.priority == StrategicAIManager.Priority.Resources)
            {
              // Under Resources the ships budget is 0 from Assess, so only ships costing 0 or less
              // can be listed.
              buildableShips = GetAffordableBuildableShips(shipyardsByLeastAlliedValue[i].Key, strategicAi.resourcingUnits,
                  budget);
            }
            else
            {
              buildableShips = new List<JALNERO.Core.Data.Ship.ShipData>();
            }


            StarSystem location = shipyardsByLeastAlliedValue[i].Key.getLocation();

            if (buildableShips.Count > 0)
            {
              //Get the cheapest, and then iterate from lowest to highest, randomising about whether or not to stop at each attempt.
              List<JALNERO.Core.Data.Ship.ShipData> buildableShipsOrdered = buildableShips.OrderBy(x => x.tradeCost).ToList();
              bool built = false;

              // Picks are weighted by cost: a ship is taken when a random roll below highestCost
              // is under its cost, so dearer ships are likelier and the dearest is always taken if
              // reached.
              int highestCost = buildableShipsOrdered.Last().tradeCost;

              for (int j = 0; j < buildableShipsOrdered.Count; j++)
              {
                if (!built && UnityEngine.Random.Range(0, highestCost) < buildableShipsOrdered[j].tradeCost)
                {
                  var ship = buildableShipsOrdered[j];

                  Debug.Log("Building ship: " + ship + " at " + location);
                  
                  // The charge uses the multiplied cost, but affordability was checked on the raw
                  // tradeCost, so budget can go below zero.
                  int shipBuildCost = Mathf.RoundToInt(ship.tradeCost * f.aiCostMultiplier);

                  //Reduce our own funds, but to the absolute.
                  strategicAi.state.factionStates.addToFunds(f.factionId, 0- shipBuildCost, false);


                  budget -= shipBuildCost;
                  // Queues one ship with the faction's default loadout for that hull.
                  shipyardsByLeastAlliedValue[i].Key.setBuildOrder(ship.prefabName, strategicAi.state.loadoutManager.GetDefaultLoadout(ship.prefabName, f), 1);
                  strategicAi.turnSummary.shipsBuilt++;
                  built = true;
                }
              }
            }
          }
        }
        if (Time.realtimeSinceStartup > elapsedTime + strategicAi.maxFrameWait)
        {
          yield return null;
          elapsedTime = Time.realtimeSinceStartup;
        }
      }

      // Clamped at zero, since the multiplied charges can overshoot the budget.
      strategicAi.assessmentInfo.stepBudget[StrategicAI.BuildSteps.BuildShips] = Mathf.Max(0, budget);
      yield return null;
    }

    private List<JALNERO.Core.Data.Ship.ShipData> GetAffordableBuildableShips(IShipyard shipyard, List<JALNERO.Core.Data.Ship.ShipData> shipsToChooseFrom, int budget)
    {
      List<JALNERO.Core.Data.Ship.ShipData> suitableShips = new List<JALNERO.Core.Data.Ship.ShipData>();
      //Use the shipyard build data, not all the ships
      List<BuildData> bdList = shipyard.getBuildData(false);
      List<WeightClass> shipWeights = getWeightClasses(bdList);


      for (int i = 0; i < shipsToChooseFrom.Count; i++)
      {
        //Both cost, and ship weight class.
        if (shipsToChooseFrom[i].tradeCost <= budget && shipWeights.Contains(shipsToChooseFrom[i].weightClass))
        {

          suitableShips.Add(shipsToChooseFrom[i]);
        }
      }

      return suitableShips;
    }

    private List<WeightClass> getWeightClasses(List<BuildData> bdList)
    {
      List<WeightClass> retVal = new List<WeightClass>();
      for (int i = 0; i < bdList.Count; i++)
      {
        if (!retVal.Contains(bdList[i].weightClass))
        {
          retVal.Add(bdList[i].weightClass);
        }
      }
      return retVal;
    }
  }
}
