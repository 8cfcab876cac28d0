using System;
using System.Linq;
using JALNERO;
using JALNERO.Console;
using JALNERO.Core;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Supervisor;
using Xunit;
using Xunit.Abstractions;

namespace DFCore.Tests
{
    public class ZzConsoleScratch
    {
        readonly ITestOutputHelper o;
        public ZzConsoleScratch(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Explore()
        {
            var sw = new System.IO.StringWriter(); var old = System.Console.Out; System.Console.SetOut(sw);
            try {
            Game.start();
            Game.play("click HomeScreenMenuController.launchStoryCampaignAfterFade", "wait 5");
            var sup = Service<SupervisorService>.GetInstance();
            var st = sup.match.state;
            var c = new DFScriptController.CommandData { refName = "tMove", command = "MoveShips" };
            foreach (var kv in new[]{("faction","0"),("sourceStarSystem","s-home"),("destinationStarSystem","s-ambush"),("status","NormalSpace")}) c.parameterData.setValue(kv.Item1, kv.Item2);
            st.campaign.commandScheduler.run(c);
            sup.setGameMode(SupervisorService.GameMode.Tactical, new TacticalPayload(st.starMap.findByRefName("s-ambush")));
            Game.play("wait 10");
            var console = Service<ConsoleController>.GetInstance();
            o.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " ts " + UnityEngine.Time.timeScale + " speed " + sup.match.getGameSpeed());
            Game.play("key Y");
            o.WriteLine("ts " + UnityEngine.Time.timeScale + " speed " + sup.match.getGameSpeed());
            Game.play("key Pause");
            o.WriteLine("ts " + UnityEngine.Time.timeScale + " paused " + sup.match.IsPaused());
            Game.play("key Pause");
            o.WriteLine("ts " + UnityEngine.Time.timeScale + " paused " + sup.match.IsPaused());
            Game.play("key F10");
            o.WriteLine("photo " + JALNERO.Core.Tactical.MapController.IsPhotoModeActive() + " ts " + UnityEngine.Time.timeScale);
            Game.play("key T", "wait 1s");
            Game.play("key F10");
            o.WriteLine("photo " + JALNERO.Core.Tactical.MapController.IsPhotoModeActive() + " ts " + UnityEngine.Time.timeScale);
            Game.play("key LeftControl+BackQuote", "type devtools", "type help", "type spacelist", "type spaceload Nebula", "type spacelights", "type sethull 50", "type setfaction 1", "type capture 0", "type klf", "type win", "wait 3s");
            o.WriteLine(string.Join("\n", console.log.Where(l => !l.Contains("#999"))));
            o.WriteLine("mission " + FindMC()?.currentMission?.missionState);
            } finally { System.Console.SetOut(old); }
            o.WriteLine(string.Join("\n", sw.ToString().Split('\n').Where(l => l.StartsWith("!") || l.Contains("xception") || l.Contains("creenshot") || l.StartsWith("   at JALNERO")).Distinct().Take(60)));
        }
        static JALNERO.Core.Tactical.MapController FindMC() => UnityEngine.Object.FindObjectOfType<JALNERO.Core.Tactical.MapController>();
    }
}
