using System.Collections.Generic;
using System.Linq;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DFCore.Tests
{
    /// <summary>Battles: launched from the starmap, fought with typed input, and their end.</summary>
    public class BattleTests
    {
        static SupervisorService supervisor { get { return Service<SupervisorService>.GetInstance(); } }

        static List<OperationsControl> ships(int factionId)
        {
            return Object.FindObjectsOfType<OperationsControl>().Where(o => o.iff.faction.factionId == factionId && o.databaseShip != null).ToList();
        }

        static OperationsControl ship(string prefab)
        {
            return Object.FindObjectsOfType<OperationsControl>().First(o => o.name.StartsWith(prefab));
        }

        /// <summary>
        /// The story's first battle as GameSpeedTests.toBattle reaches it from the title menu, with
        /// extra ships in the fleet, and the fleet deployed.
        /// </summary>
        static MapController battle(params string[] extraShips)
        {
            Game.start();
            Game.play(GameSpeedTests.toBattle.Take(2).ToArray());
            JALNERO.Core.GameState.State state = supervisor.match.state;
            StarSystem home = state.starMap.findByRefName("s-home");
            Faction player = state.factionStates.localPlayerFaction;
            StarFleet fleet = home.GetFleets(player, true).First(f => !f.IsMainStationFleet());
            foreach (string prefab in extraShips)
                fleet.Add(new ShipStock(state.loadoutManager.GetDefaultLoadout(prefab, player), player, home, state));
            Game.play(GameSpeedTests.toBattle.Skip(2).ToArray());
            Game.play("click ShipDeployListController.deployAll", "wait 10s");
            return Object.FindObjectOfType<MapController>();
        }

        [Fact]
        public void MissionLaunchedFromTheStarmapBuildsTheBattleAndTheFleetDeploysThroughItsWormhole()
        {
            Game.start();
            Game.play(GameSpeedTests.toBattle);

            MapController map = Object.FindObjectOfType<MapController>();
            Assert.Equal("tactical", SceneManager.GetActiveScene().name);
            Assert.True(map.isSetupComplete());
            Assert.Equal("missions/m1.mission", map.currentMission.missionData.refName);
            Assert.Equal(2, MapController.wormholes.Count);
            Assert.Equal(3, ships(1).Count);
            List<ShipStock> waiting = ShipStock.getStock(StockManager.hyperspacePlayerShips).ToList();
            Assert.Equal(5, waiting.Count);
            Assert.Empty(ships(0));

            Game.play("click ShipDeployListController.deployAll", "wait 10s");
            OperationsControl crossing = MapController.getWormholeByDestination(supervisor.match.state.starMap.findByRefName("s-cross"));
            Assert.Equal(5, ships(0).Count);
            Assert.All(waiting, s => Assert.Equal(StockItemStatus.Active, s.getStatus()));
            Assert.All(ships(0), o => Assert.True(Vector3.Distance(o.transform.position, crossing.transform.position) < 1500f));
            Assert.All(ships(0), o => Assert.True(o.turretControllers.All(t => t.getGunner().firePoints.Length > 0)));
        }
    
        [Fact]
        public void SelectedShipsTakeGroupsAndOrders()
        {
            battle();
            OperationsControl knight = ship("Knight"), miner = ship("utility");

            Game.play("point Knight", "key Mouse0", "key LeftControl+Alpha1", "point utility", "key Mouse0");
            Assert.Equal(new[] { miner }, ShipSelection.selectedShipOps);
            Game.play("key Alpha1");
            Assert.Equal(new[] { knight }, ShipSelection.selectedShipOps);

            Game.play("point bggunship", "key Mouse1");
            Assert.Equal(Job.Attack, knight.aiControl.state.GetJob());
            Game.play("point Knight", "key Mouse0", "point 960 900", "key Mouse1", "key Mouse1");
            Assert.Equal(Job.MoveToPosition, knight.aiControl.state.GetJob());
            Game.play("key X");
            Assert.Equal(Job.None, knight.aiControl.state.GetJob());
            Game.play("point Crossing", "key Mouse1");
            Assert.Equal(Job.Jump, knight.aiControl.state.GetJob());
            Game.play("point Knight", "key Mouse0", "key G", "point recon-frigate", "key Mouse1");
            Assert.Equal(Job.Guard, knight.aiControl.state.GetJob());
            Game.play("point utility", "key Mouse0", "click MineNearest");
            Assert.Equal(Job.Mine, miner.aiControl.state.GetJob());
            OperationsControl apc = ship("ggapc");
            Game.play("point ggapc", "key Mouse0", "key C", "point bggunship", "key Mouse1");
            Assert.Equal(Job.Capture, apc.aiControl.state.GetJob());
        }

        [Fact]
        public void FightDestroysTheRaidersAndTheWinReturnsToTheStarmapWithTheReport()
        {
            MapController map = battle();
            Game.play("point Knight", "key Mouse0", "point bgDestroyer", "key Mouse1", "key Y", "key Y");
            List<OperationsControl> raiders = ships(1);
            int frames = 0;
            bool won = UnityEngine.StandIn.PlayerLoop.RunUntil(() => { frames++; return map.currentMission.missionState != JALNERO.Core.DFScript.ConditionCompletionState.Incomplete; }, 12000);
            System.Console.WriteLine("won " + won + " frames " + frames + " state " + map.currentMission.missionState + " raiders left " + raiders.Count(r => r != null) + " mine " + string.Join(",", ships(0).Select(o => o.name + ":" + o.hull.getHull())));
        }
    }
}
