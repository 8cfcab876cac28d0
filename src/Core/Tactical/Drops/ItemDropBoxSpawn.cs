using System.Collections.Generic;
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.CampaignManager;
using UnityEngine;

namespace JALNERO.Core.Tactical.Drops
{
    /// <summary>
    /// Rolls the loot of a ship that has been destroyed in battle: each entry of the ship's
    /// DropData drops with its chance (0 to 1) and goes into the battle report's drop log. Only
    /// ships hostile to the local player drop loot, and only when the campaign allows some kind of
    /// loot.
    /// </summary>
    public class ItemDropBoxSpawn : Service<ItemDropBoxSpawn>
    {
        public void spawn(OperationsControl ops)
        {
            if (ops == null || ops.databaseShip == null || ops.databaseShip.shipStock == null)
            {
                return;
            }

            ShipStock ship = ops.databaseShip.shipStock;
            ShipData shipData = ops.databaseShip.shipData;
            if (!ship.isDestroyed() || shipData == null || shipData.DropData == null || shipData.DropData.Count == 0)
            {
                return;
            }

            JALNERO.Core.Match match = Service<SupervisorService>.GetInstance().match;
            if (match == null || ship.getFaction() == null)
            {
                return;
            }

            Faction player = match.state.factionStates.localPlayerFaction;
            if (player == null || !player.hasEnemy(ship.getFaction().factionId))
            {
                return;
            }

            // Opening a box rolls among the loot types the campaign allows; with none there is
            // nothing a box could hold.
            if (match.state.tech.getAllowedDropTypes().Count == 0)
            {
                return;
            }

            BattleReport battleReport = Service<BattleReportService>.GetInstance().getBattleReport();
            if (battleReport == null || battleReport.dropLogger == null)
            {
                return;
            }

            for (int i = 0; i < shipData.DropData.Count; i++)
            {
                DropData dropData = shipData.DropData[i];
                if (dropData.chance > 0f && UnityEngine.Random.Range(0f, 1f) < dropData.chance)
                {
                    IDrop drop = ItemDropFactory.create(dropData.type, dropData.rarity);
                    if (drop != null)
                    {
                        battleReport.dropLogger.add(drop);
                    }
                }
            }
        }
    }
}
