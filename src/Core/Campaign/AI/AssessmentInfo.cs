/*
 * Holds one faction's AI plan for a turn: the chosen priority, a budget per build step, the order
 * in which the build steps run, and the resources at turn start and produced. StrategicAI.Solve
 * reads stepOrder and stepBudget and carries leftover budget from one step to the next. ToString
 * lays the figures out with rich-text line breaks for the AI log.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Starmap;
using JALNERO.Core.GameState;
using UnityEngine;
using JALNERO.Core.Common;
using JALNERO.Core.GameState.Stock;
using static JALNERO.Core.Starmap.NetworkManager;
using JALNERO.Core.Data.Ship;
using JALNERO.Console;
using JALNERO.Core.Database.Stock;

namespace JALNERO.Core.Campaign.AI {
    public class AssessmentInfo {
        public StrategicAIManager.Priority priority;
        public Dictionary<StrategicAI.BuildSteps, int> stepBudget = new Dictionary<StrategicAI.BuildSteps, int>();
        public int turnStartingBudget;
        public int resourceProduction;
        public List<StrategicAI.BuildSteps> stepOrder = new List<StrategicAI.BuildSteps>();

        public AssessmentInfo() {
            Reset();
        }

        /// <summary>
        /// Writes a zero entry for every BuildSteps value, so indexing stepBudget by any step, as
        /// ToString does, never throws. Priority, stepOrder and the two totals are left unchanged.
        /// </summary>
        public void Reset() {
            foreach (int stepBudgetKey in Enum.GetValues(typeof(StrategicAI.BuildSteps))) {
                stepBudget[(StrategicAI.BuildSteps)stepBudgetKey] = 0;
            }
        }

        public override string ToString() {
            return "Priority: " + priority.ToString() + "<br>"
                + "Starting resources: " + turnStartingBudget.ToString() + "<br>"
                + "Station budget: " + stepBudget[StrategicAI.BuildSteps.BuildStations].ToString() + "<br>"
                + "Module budget: " + stepBudget[StrategicAI.BuildSteps.BuildModules].ToString() + "<br>"
                + "Fleet budget: " + stepBudget[StrategicAI.BuildSteps.BuildShips].ToString() + "<br>"
                + "Resource production: " + resourceProduction.ToString();
        }
    }
}
