/*
 * Event payload carrying one AI job queue item reference, which is null until assigned.
 */
using JALNERO.Core.Tactical.Ship.AI;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsJobQueueItem : System.EventArgs
    {
        public JobQueueItem jobQueueItem { get; set; }
    }
}
