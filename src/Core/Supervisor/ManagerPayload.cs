using JALNERO.Core.Data.GameState;
using JALNERO.UI.CampaignManager;

namespace JALNERO.Core.Supervisor
{
    /// <summary>
    /// Holds the data handed into the manager scene: the report of the battle just fought, or a
    /// state loaded from a save.
    /// </summary>
    public class ManagerPayload
    {
        public BattleReport battleReport;
        public StateData loadedState;
    }
}
