/*
 * Runs campaign script commands either at once or on a later turn. run parses a zero-delay command
 * straight away through the shared CommandParser. When that command carries the manager-required
 * attribute and the game is not in Manager mode, run holds it in itemsAwaitingManagerLoad instead;
 * any other delay wraps it in a ScheduleItem. update, called by the owner, parses and drops every
 * scheduled item whose start turn has come, and runCommandsQueuedForManager drains the held
 * commands once the manager loads.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.DFScript;
using UnityEngine;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Campaigns
{
  public class CommandScheduler
  {
    public CommandParser commandParser;
    public Campaign campaign;

    /// <summary>
    /// Commands waiting for their turn; each one leaves the list in the same update that parses it.
    /// </summary>
    public List<ScheduleItem> scheduledItems;
    /// <summary>
    /// Scratch list reused by update so that items leave scheduledItems only after the whole scan
    /// is done.
    /// </summary>
    public List<ScheduleItem> itemsToRemove;

    public List<DFScriptController.CommandData> itemsAwaitingManagerLoad;

    public CommandScheduler(Campaign newCampaign)
    {
      campaign = newCampaign;
      commandParser = new CommandParser(campaign);
      scheduledItems = new List<ScheduleItem>();
      itemsToRemove = new List<ScheduleItem>();
      itemsAwaitingManagerLoad = new List<DFScriptController.CommandData>();
    }

    public void run(DFScriptController.CommandData commandData)
    {
      // Only an exact zero runs now; a delay such as 0.3 is scheduled, rounds to 0 turns and so
      // fires at the next update.
      if(commandData.delay == 0)
      {
        if(campaign.campaignData.commandHasAttribute<CampaignCommandRequiresManagerAttribute>(commandData.command))
        {
          if(Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().getGameMode() != JALNERO.Core.Supervisor.SupervisorService.GameMode.Manager)
          {
            Debug.Log("Delaying execution of command until manager has loaded");
            itemsAwaitingManagerLoad.Add(commandData);
            // A callback is registered for each command held here; runCommandsQueuedForManager
            // clears the list after parsing, so a repeated call parses nothing a second time.
            Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().registerCallbackOnManagerLoad(runCommandsQueuedForManager);
            return;
          }
        }
        commandParser.parse(commandData);
      }
      else
      {
        schedule(commandData);
      }
    }

    private void schedule(DFScriptController.CommandData commandData)
    {
      scheduledItems.Add(new ScheduleItem(commandData, campaign));
    }

    public void runCommandsQueuedForManager()
    {
      for(int i = 0; i < itemsAwaitingManagerLoad.Count; i++)
      {
        Debug.Log(itemsAwaitingManagerLoad[i].command);
        commandParser.parse(itemsAwaitingManagerLoad[i]);
      }
      itemsAwaitingManagerLoad.Clear();
    }

    public void update()
    {
      itemsToRemove.Clear();
      for(int i = 0; i < scheduledItems.Count; i++)
      {
        // Scheduled items are parsed here without the manager check that run applies.
        if(scheduledItems[i].startTime <= campaign.state.turn)
        {
          commandParser.parse(scheduledItems[i].commandData);
          itemsToRemove.Add(scheduledItems[i]);
        }
      }

      // Removal waits for this second pass because removing inside the first loop would shift the
      // indexes and skip the item after each one removed.
      for(int i = 0; i < itemsToRemove.Count; i++)
      {
        scheduledItems.Remove(itemsToRemove[i]);
      }
    }

    public class ScheduleItem
    {
      public int startTime;
      public DFScriptController.CommandData commandData;

      public ScheduleItem(DFScriptController.CommandData newCommandData, Campaign campaign)
      {
        // Example: at turn 5 a delay of 2.4 gives startTime 7, and update parses the command once
        // campaign.state.turn reaches 7.
        startTime = campaign.state.turn + Mathf.RoundToInt(newCommandData.delay);
        commandData = newCommandData;
      }
    }
  }
}
