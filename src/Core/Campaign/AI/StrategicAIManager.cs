/*
 * Creates one StrategicAI per qualifying faction and runs their turns in sequence. Only factions
 * that are both AI-controlled and active are kept, and they act in the faction collection's order.
 */
using System.Collections;
using System.Collections.Generic;
using JALNERO.Core.Campaign.AI.Steps;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Console;
using UnityEngine;
using Object = System.Object;

namespace JALNERO.Core.Campaign.AI
{
  public class StrategicAIManager
  {
    public enum Priority
    {
      Resources,
      MilitaryBuild
    }

    private Match match;

    public List<StrategicAI> strategicAIs = new List<StrategicAI>();

    public StrategicAIManager(Match match)
    {
      this.match = match;
      for (var index = 0; index < match.state.factionStates.factionDataCollection.factions.Count; index++)
      {
        // An AI object is built for every faction, but it is only kept when both the isAi and
        // active flags hold.
        StrategicAI ai = new StrategicAI(match.state.factionStates.factionDataCollection.factions[index], match.state);
        if (match.state.factionStates.factionDataCollection.factions[index].isAi && match.state.factionStates.factionDataCollection.factions[index].active)
        {
          strategicAIs.Add(ai);
        }
      }
    }

    public IEnumerator solveAll()
    {
      for (int i = 0; i < strategicAIs.Count; i++)
      {
        // Yielding each Solve in turn makes one faction's turn finish before the next faction's
        // begins.
        yield return strategicAIs[i].Solve();
      }
    }
  }
}
