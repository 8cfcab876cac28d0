/*
 * Gives each AI turn step a shared setup and timing wrapper. StartSolve stores the faction, the
 * shared AssessmentInfo and the turn state in fields, then yields the subclass's overridden Solve
 * and logs the step name and duration when AI logging is on. Those fields are set only in
 * StartSolve, so Solve depends on being reached through it.
 */
using System.Collections;
using System.Collections.Generic;
using JALNERO.Core.Campaign.AI;
using JALNERO.Core.Data;
using JALNERO.Core.GameState;
using UnityEngine;
using JALNERO.Console;
using JALNERO.Core.Common;

namespace JALNERO.Core.Campaign.AI.Steps
{
  public class BaseStep
  {
    protected Faction f;
    protected Faction faction => f;
    protected AssessmentInfo assessmentInfo;
    protected StrategicAI strategicAi;
    protected TurnState factionTurnState;
    public float elapsedTime;

    public BaseStep(StrategicAI strategicAi)
    {
      this.strategicAi = strategicAi;
    }

    public IEnumerator StartSolve(Faction f, AssessmentInfo assessmentInfo, TurnState factionTurnState)
    {
      this.f = f;
      this.assessmentInfo = assessmentInfo;
      this.factionTurnState = factionTurnState;
      // elapsedTime holds the start timestamp at this point, not a duration; the duration is taken
      // from it after Solve finishes.
      elapsedTime = Time.realtimeSinceStartup;

      if (DevTools.aiLog)
      {
        ConsoleController cc = Service<ConsoleController>.GetInstance();
        cc.appendLogLine("<b>STEP: " + this.GetType().Name + "</b>", true);
      }

      yield return Solve();
      if (DevTools.aiLog)
      {
        ConsoleController cc = Service<ConsoleController>.GetInstance();
        cc.appendLogLine("Time taken: " + (Time.realtimeSinceStartup - elapsedTime), true);
      }
      yield return null;
    }

    protected virtual IEnumerator Solve()
    {
      yield return null;
    }
  }
}
