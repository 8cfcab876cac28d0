/*
 * Event payload carrying one loadout data object, which is null until assigned.
 */
using JALNERO.Core.Data;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsLoadout : System.EventArgs
    {
        public LoadoutData loadoutData { get; set; }
    }
}
