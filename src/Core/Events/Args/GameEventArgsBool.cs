/*
 * Event payload carrying a single boolean setting, which is false when unset.
 */
namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsBool : System.EventArgs
    {
        public bool setting { get; set; }
    }
}
