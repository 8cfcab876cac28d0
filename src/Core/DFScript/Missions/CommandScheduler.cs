/*
 * Runs mission commands either at once or after a delay measured on the map clock, and keeps
 * pending ones so they can be saved and restored. A zero-delay command goes straight to the parser
 * while the mission is active; any other command becomes a ScheduleItem due at the current map
 * time plus its delay. Repeated calls to update parse and drop each item whose due time has
 * passed. Export and import convert pending items to and from start times plus command reference
 * names.
 */
using JALNERO.Core.Data.DFScript;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical;
using System.Collections.Generic;
using UnityEngine;
using static JALNERO.Core.Data.DFScript.DFScriptController;

namespace JALNERO.Core.DFScript.Missions
{
    public class CommandScheduler
    {
        public CommandParser commandParser;
        public Mission mission;
        public List<ScheduleItem> scheduledItems;
        public List<ScheduleItem> itemsToRemove;

        /// <summary>
        /// Moves every pending start time earlier by the skip; for example, an item due at 50 with
        /// a skip of 20 becomes due at 30. Skips of zero or less change nothing.
        /// </summary>
        public void jumpSeconds(double timeToSkip)
        {
            if (timeToSkip > 0)
            {
                float timeToSkipFloat = (float)timeToSkip;
                for (int i = 0; i < scheduledItems.Count; i++)
                {
                    scheduledItems[i].startTime -= timeToSkipFloat;
                }
            }
        }

        public CommandScheduler(Mission newMission)
        {
            mission = newMission;
            commandParser = new CommandParser(mission);
            scheduledItems = new List<ScheduleItem>();
            itemsToRemove = new List<ScheduleItem>();
        }

        public void run(CommandData commandData)
        {
            // A zero-delay command sent while the mission is inactive is queued instead, so it
            // fires on the first update after the time it was queued.
            if (commandData.delay == 0 && mission.active)
            {
                commandParser.parse(commandData, true);
            }
            else
            {
                schedule(commandData);
            }
        }

        void schedule(CommandData commandData)
        {
            scheduledItems.Add(new(commandData));
        }

        public void update()
        {
            // Due items are collected here and removed after the loop, because removing them
            // during the indexed loop would skip the following item.
            itemsToRemove.Clear();

            for (int i = 0; i < scheduledItems.Count; i++)
            {
                // The strict comparison means an item due exactly at the current map time waits
                // for a later update.
                if (scheduledItems[i].startTime < Service<MapClockService>.GetInstance().getMapTime())
                {
                    commandParser.parse(scheduledItems[i].commandData, true);
                    itemsToRemove.Add(scheduledItems[i]);
                }
            }

            for (int i = 0; i < itemsToRemove.Count; i++)
            {
                scheduledItems.Remove(itemsToRemove[i]);
            }
        }

        public void importStateData(List<ScheduledCommandStateData> importedData)
        {
            for (int i = 0; i < importedData.Count; i++)
            {
                scheduledItems.Add(new(importedData[i], mission.missionData));
            }
        }

        public List<ScheduledCommandStateData> exportStateData()
        {
            List<ScheduledCommandStateData> scheduledItemExportData = new();

            for (int i = 0; i < scheduledItems.Count; i++)
            {
                scheduledItemExportData.Add(scheduledItems[i].exportStateData());
            }

            return scheduledItemExportData;
        }

        public class ScheduleItem
        {
            public float startTime;
            public CommandData commandData;

            public ScheduleItem(CommandData newCommandData)
            {
                startTime = Service<MapClockService>.GetInstance().getMapTime() + newCommandData.delay;
                commandData = newCommandData;
            }

            public ScheduleItem(ScheduledCommandStateData importedData, MissionData missionData)
            {
                this.startTime = importedData.startTime;
                // The command is restored by looking up its reference name in the mission data.
                this.commandData = missionData.GetCommand(importedData.commandRefName);
            }

            public ScheduledCommandStateData exportStateData()
            {
                return new ScheduledCommandStateData
                {
                    startTime = startTime,
                    commandRefName = commandData.refName
                };
            }
        }
    }
}
