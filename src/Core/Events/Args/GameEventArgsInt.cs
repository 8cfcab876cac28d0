/*
 * Event payload carrying a single integer value, which is zero when unset.
 */
namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsInt : System.EventArgs
    {
        public int val { get; set; }
    }
}
