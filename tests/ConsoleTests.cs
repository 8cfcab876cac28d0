using System.Linq;
using JALNERO;
using JALNERO.Console;
using Xunit;

namespace DFCore.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void CommandsRunByNameAndUnknownOnesAreReported()
        {
            Service<ConsoleController>.Init();
            ConsoleController console = Service<ConsoleController>.GetInstance();
            console.amVisible = true;

            console.runCommandString("HELP");
            Assert.Contains(console.log, line => line.Contains("spacelist"));
            Assert.DoesNotContain(console.log, line => line.Contains("ailog"));

            console.runCommandString("nosuchcommand 1 2");
            Assert.Contains("Unknown command 'nosuchcommand'", console.log.Last());
        }
    }
}
