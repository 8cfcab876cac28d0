using JALNERO;
using JALNERO.Console;
using JALNERO.Core.Supervisor;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DFCore.Tests
{
    /// <summary>Starts the game from the start, as `dotnet run --project player` does, and plays typed lines.</summary>
    public static class Game
    {
        public static void start()
        {
            // The last test's campaign is let go as a new match lets it go: its handlers sit on the process-wide events.
            Service<SupervisorService>.GetInstance().match?.state?.campaign?.deactivateCampaign();
            PlayerLoop.ResetWorld();
            // The same random draws whichever tests ran before (the AI places fleets at random).
            PlayerLoop.SeedRandom(1);
            Service<SupervisorService>.Init();
            Service<ConsoleController>.Init();
            Player.Program.start();
        }

        public static void play(params string[] lines)
        {
            foreach (string line in lines)
                Player.Program.play(line);
        }
    }
}
