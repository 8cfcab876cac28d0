/*
 * Event payload carrying a single string value, which is null when unset.
 */
namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsString : System.EventArgs
    {
        public string val { get; set; }
    }
}
