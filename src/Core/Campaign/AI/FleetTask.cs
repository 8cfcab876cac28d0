/*
 * Describes one AI job of building, attacking or defending at a star system, and the fleet it is
 * handed to. The list constructor copies the candidate systems and leaves taskDestination null
 * until AssignToFleet picks one. The other constructor sets the destination directly. StrategicAI
 * keeps tasks in fleetTasks, compares them with Matches and discards those TaskComplete reports as
 * done.
 */
using System.Collections.Generic;
using JALNERO.Core.Common;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Starmap;
using JALNERO.Console;

namespace JALNERO.Core.Campaign.AI {
    public class FleetTask {
        public enum TaskType {
            Build,
            Attack,
            Defend
        }

        public TaskType taskType;
        public List<ShipData> taskBuildItem;
        public StarSystem taskDestination;
        public StarFleet assignedTo;
        public bool assigned;
        public List<StarSystem> candidateLocations = new List<StarSystem>();

        public FleetTask(TaskType taskType, List<ShipData> taskBuildItem, List<StarSystem> taskDestination) {
            this.taskType = taskType;

            // Both lists are copied, so later changes to the caller's lists do not affect the
            // task.
            candidateLocations = new List<StarSystem>(taskDestination);
            this.taskBuildItem = new List<ShipData>(taskBuildItem);
            if (DevTools.aiLog) {
                Service<ConsoleController>.GetInstance().appendLogLine("Task: " + taskType.ToString() + " at [" + candidateLocations.TextList() + "]  items [" + taskBuildItem.TextList() + "].");
            }
        }

        public FleetTask(TaskType taskType, List<ShipData> taskBuildItem, StarSystem taskDestination) {
            this.taskType = taskType;
            this.taskDestination = taskDestination;
            // This constructor keeps the caller's list itself and leaves candidateLocations empty.
            this.taskBuildItem = taskBuildItem;
            if (DevTools.aiLog) {
                Service<ConsoleController>.GetInstance().appendLogLine("Task: " + taskType.ToString() + " at [" + candidateLocations.TextList() + "]  items [" + taskBuildItem.TextList() + "].");
            }
        }

        public void AssignToFleet(StarFleet fleet, StarSystem chosenTaskDestination) {
            assignedTo = fleet;
            assigned = true;
            taskDestination = chosenTaskDestination;
        }

        /// <summary>
        /// Build ends once the destination has a station found by GetStation(null) or a shipyard
        /// build order. Defend ends when the assigned fleet's faction has no station there.
        /// Whatever the type, an assigned task also ends when its fleet is null or empty, or has no
        /// path while away from the destination.
        /// </summary>
        public bool TaskComplete() {
            switch (taskType) {
                case TaskType.Build:
                    if (taskDestination != null) {
                        if (taskDestination.GetStation(null) != null || taskDestination.shipyard.getBuildOrder() != null) {
                            return true;
                        }
                    }
                    break;
                case TaskType.Attack:
                    // Attack tasks end once the assigned fleet is at the destination.
                    if (assignedTo != null && assignedTo.location == taskDestination) {
                        return true;
                    }
                    break;
                case TaskType.Defend:
                    if (taskDestination != null && assignedTo != null && taskDestination.GetStation(assignedTo.GetFaction()) == null) {
                        return true;
                    }
                    break;
            }
            if (assigned) {
                // && binds tighter than ||, so a missing path ends the task only when the fleet is
                // not already at taskDestination.
                if (assignedTo == null || (assignedTo.ships.Count == 0 || assignedTo.GetPath() == null && assignedTo.location != taskDestination)) {
                    return true;
                }
            }
            return false;
        }

        internal bool Matches(FleetTask newTask) {
            if (taskBuildItem == newTask.taskBuildItem && taskDestination == newTask.taskDestination && taskType == newTask.taskType) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the task builds checkTaskBuildItem at exactly checkTaskDestination, or when
        /// checkTaskDestination is one of the candidates and the type matches. The item test
        /// ignores the type.
        /// </summary>
        internal bool Matches(TaskType checkTaskType, ShipData checkTaskBuildItem, StarSystem checkTaskDestination = null) {
            if ((taskBuildItem.Contains(checkTaskBuildItem) && taskDestination == checkTaskDestination) ||
                (candidateLocations.Contains(checkTaskDestination) && taskType == checkTaskType)) {
                return true;
            }
            return false;
        }
    }
}
