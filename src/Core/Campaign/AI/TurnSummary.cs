/*
 * Holds one AI turn's build counts and reports them together with the starting budget and
 * production from its AssessmentInfo.
 */
using JALNERO.Core.Common;
using JALNERO.Console;

namespace JALNERO.Core.Campaign.AI
{
  public class TurnSummary
  {
    public AssessmentInfo assessmentInfo;
    public int shipsBuilt;
    public int stationsBuilt;
    public int modulesBuilt;
    public int endingResources = 0;

    public TurnSummary (AssessmentInfo assessmentInfo)
    {
      this.assessmentInfo = assessmentInfo;
    }

    public override string ToString()
    {
      // Spent is the starting budget minus endingResources: 12000 at the start and 9000 at the end
      // gives 3000, and if endingResources stays 0, spent equals the whole starting budget.
      return "BUILT: " +
              "Ships:" + shipsBuilt
              + " Stations:" + stationsBuilt
              + " Modules:" + modulesBuilt
              + "<br>STATUS: " +
              "Resources (start): " + assessmentInfo.turnStartingBudget
              + " Resources (spent): " + (assessmentInfo.turnStartingBudget - endingResources)
              + " Production (start):" + assessmentInfo.resourceProduction;
    }
  }
}
