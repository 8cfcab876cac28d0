/*
 * Drives the game through Game.start and typed lines, then reads the live HUD objects to check
 * that they mirror the battle state. Each test starts a fresh world and reaches a tactical battle,
 * one by playing the campaign map and one by running script commands directly. It then deploys,
 * selects, damages or builds ships and compares the ship list, order palette, overlays, timer,
 * command points and station build list with the game's own values.
 */
using System.Linq;
using JALNERO;
using JALNERO.Core;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Tactical;
using JALNERO.UI.Tactical.ShipBuild;
using JALNERO.UI.Tactical.ShipList.Ship;
using JALNERO.UI.Tactical.ShipUI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace DFCore.Tests
{
    /// <summary>The battle HUD follows the battle: ship list, command palette, overlays, timer, command points, station builds.</summary>
    public class HudTests
    {
        /// <summary>
        /// Found anew on each access, so it returns the HUD of the world that the latest Game.start
        /// built.
        /// </summary>
        static GameUIReferences hud { get { return Object.FindObjectOfType<GameUIReferences>(); } }

        static ShipButton[] listed(string design)
        {
            // Matches on the design name shown on the button, so a ship counts only once a button
            // carrying that name sits under the ship list.
            return hud.shipListUI.GetComponentsInChildren<ShipButton>().Where(b => b.shipButtonInfo.detailsDesignName.text == design).ToArray();
        }

        static int commandPoints()
        {
            // Reads the service's count for the local player's faction, the value the HUD's
            // command point label is checked against.
            return Service<CommandPointService>.GetInstance().getPoints(Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction);
        }

        [Fact]
        public void HudFollowsDeploySelectionAndDamage()
        {
            Game.start();
            Game.play("wait 2s", "click HomeScreenMenuController.launchStoryCampaignAfterFade", "wait 3s");
            // Each leg selects the hub the fleet is at, ticks checkBox, right-clicks the next hub,
            // ends the turn and waits, taking the fleet from s-home through s-cross to s-ambush.
            foreach (string[] leg in new[] { new[] { "s-home", "s-cross" }, new[] { "s-cross", "s-ambush" } })
                Game.play("click Hub: " + leg[0], "click checkBox", "rightclick Hub: " + leg[1], "click turnButton", "wait 5s");
            Game.play("click Hub: s-ambush", "click missionButton", "click startMissionButton", "wait 3s");
            // The pattern takes 1:5 and then one digit, so 1:50 to 1:59 passes and 2:00 or 1:49
            // fails.
            Assert.Matches(@"^1:5\d$", hud.missionTimerManager.timerText.text);
            Assert.Equal("Destroy the raiders ", hud.missionDetailsUi.GetComponentsInChildren<MissionDetailsItemUI>().Single().description.text);
            // Taken before deploying, so the check below can see the deployment spend points.
            int points = commandPoints();
            Assert.Equal(points.ToString(), Object.FindObjectOfType<CommandPointsUIController>().commandPointValue.text);
            Assert.Empty(listed("Knight"));

            // Deployed from the deploy list, the ship shows in the ship list, not in the deploy list.
            Game.play("click Knight", "wait 3s");
            ShipButton knight = listed("Knight").Single();
            // No other button anywhere carries the Knight name, so the deploy list no longer
            // offers it.
            Assert.DoesNotContain(Object.FindObjectsOfType<ShipButton>(), b => b != knight && b.shipButtonInfo.detailsDesignName.text == "Knight");
            Assert.True(commandPoints() < points);
            Assert.Equal(commandPoints().ToString(), Object.FindObjectOfType<CommandPointsUIController>().commandPointValue.text);
            GameObject orders = hud.transform.root.Find("Orders").gameObject;
            // The order palette stays hidden until a ship is selected.
            Assert.False(orders.activeSelf);

            // Selected in the ship list: its button is marked and the order palette comes up.
            Game.play("click Knight");
            Assert.Equal(knight.ss.ops, ShipSelection.selectedShipOps.Single());
            Assert.True(knight.selectedImage.gameObject.activeSelf && orders.activeSelf);
            Assert.True(orders.transform.Find("Attack").gameObject.activeSelf);

            // Damage shows on its button and its overlay.
            knight.ss.ops.getHullObject().stockHull.setHull(knight.h.getMaxHull() / 4);
            Game.play("wait 2");
            ShipUI overlay = hud.shipUiManager.GetComponentsInChildren<ShipUI>().Single(u => u.ops == knight.ss.ops);
            Assert.Equal(0.25f, knight.shipButtonInfo.healthBar.fillAmount, 3);
            Assert.Equal(0.25f, overlay.detailedHealthBar.fillAmount, 3);

            // Its repair module shows as an ability button; pressing it starts the ability, which repairs the hull and then recharges.
            AbilityButton repair = Object.FindObjectsOfType<AbilityButton>().Single();
            Assert.Equal("Modules/repairDrones", repair.abilityTrackers.Single().moduleStock.getPrefabName());
            // Long enough for the ability to be ready; the hull fill read next is the baseline the
            // repair must beat.
            Game.play("wait 30s");
            float hull = knight.shipButtonInfo.healthBar.fillAmount;
            Assert.True(repair.abilityTrackers[0].isReady());
            // Called directly instead of through a typed click.
            repair.buttonActivate(null);
            Assert.True(repair.abilityTrackers[0].isActivating());
            Game.play("wait 3s");
            // Neither activating nor ready after three seconds means it is recharging.
            Assert.False(repair.abilityTrackers[0].isActivating() || repair.abilityTrackers[0].isReady());
            Assert.True(knight.shipButtonInfo.healthBar.fillAmount > hull);
        }

        [Fact]
        public void ShipBuiltAtANeighbouringStationJoinsTheShipList()
        {
            Game.start();
            Game.play("wait 2s", "click HomeScreenMenuController.launchStoryCampaignAfterFade", "wait 3s");
            // A battle at Crossing, beside the home station, with the fleet there.
            SupervisorService supervisor = Service<SupervisorService>.GetInstance();
            // Each row is a command name followed by name and value pairs: a mission spawned at
            // s-cross, then faction 0's ships moved there from s-home.
            foreach (string[] c in new[] { new[] { "SpawnMission", "mission", "missions/m1.mission", "starSystem", "s-cross" },
                new[] { "MoveShips", "faction", "0", "sourceStarSystem", "s-home", "destinationStarSystem", "s-cross", "status", "NormalSpace" } })
            {
                DFScriptController.CommandData command = new DFScriptController.CommandData { refName = c[0], command = c[0] };
                // Steps by two so that c[i] is a parameter name and c[i + 1] its value.
                for (int i = 1; i < c.Length; i += 2)
                    command.parameterData.setValue(c[i], c[i + 1]);
                supervisor.match.state.campaign.commandScheduler.run(command);
            }
            // Enters the battle at Crossing directly, without the mission screens.
            supervisor.setGameMode(SupervisorService.GameMode.Tactical, new TacticalPayload(supervisor.match.state.starMap.findByRefName("s-cross")));
            Game.play("wait 3s");
            Assert.Equal("HAVEN", hud.stationBuildListManager.GetComponentsInChildren<JALNERO.UI.Tactical.StationManager.StationListItem>().Single().locationName.text);
            Assert.Single(listed("Utility Miner"));

            Game.play("click buildQueuesButton", "wait 1s");
            // The click goes straight to the build option as a left-button pointer event.
            Object.FindObjectsOfType<BuildOptionUI>().Single(o => o.shipName.text == "Utility Miner")
                .OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            // Waits so the queued miner is built and joins the fleet.
            Game.play("wait 30s");
            ShipButtonStack miners = hud.shipListUI.GetComponentsInChildren<ShipButtonStack>().Single(s => s.shipButtonInfo.detailsDesignName.text == "Utility Miner");
            // The count of two is the miner already there plus the one just built.
            Assert.Equal("2", miners.shipCountAmount.text);
            // Another ship's damage leaves the stack's health bar at its own ships' full hull.
            ShipButton other = hud.shipListUI.GetComponentsInChildren<ShipButton>().First(b => !miners.ss.Contains(b.ss));
            other.ss.ops.getHullObject().stockHull.setHull(other.h.getMaxHull() / 4);
            Game.play("wait 2");
            Assert.Equal(1f, miners.shipButtonInfo.healthBar.fillAmount, 3);
        }
    }
}
