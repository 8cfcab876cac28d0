/*
 * Event payload carrying one input category name as a string, which is null when unset.
 */
namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsInputCategory : System.EventArgs
    {
        public string categoryName { get; set; }
    }
}
