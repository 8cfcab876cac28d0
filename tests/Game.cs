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
            PlayerLoop.ResetWorld();
            // The same random draws whichever tests ran before (the AI places fleets at random).
            PlayerLoop.SeedRandom(1);
            // The last test's campaign handlers sit on the process-wide events: a new process has none.
            Service<JALNERO.Core.Events.GameEvents>.Init();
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
