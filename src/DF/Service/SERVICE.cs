using JALNERO.Core;
using JALNERO.Core.Events;

namespace DF.Service
{
    /// <summary>
    /// Short access to the supervisor's event hub and current match.
    /// </summary>
    public static class SERVICE
    {
        public static GameEvents events
        {
            get { return JALNERO.Core.Supervisor.SupervisorService.GetInstance().events; }
        }

        public static Match match
        {
            get { return JALNERO.Core.Supervisor.SupervisorService.GetInstance().match; }
        }
    }
}
