using JALNERO.Core.Starmap;

namespace JALNERO.UI.CampaignManager
{
    /// <summary>
    /// Holds data used by menus.
    /// 
    /// Provides convenience methods for accessing the stored data.
    /// </summary>
    public class ManagerService : Service<ManagerService>
    {
        /// <summary>
        /// Null until a system is chosen. Callers must check for null before using it.
        /// </summary>
        private JALNERO.Core.Starmap.StarSystem shipManageSystem;

        public void setShipManageSystem(JALNERO.Core.Starmap.StarSystem system)
        {
            this.shipManageSystem = system;
        }

        public StarSystem getShipManageSystem()
        {
            return this.shipManageSystem;
        }
    }
}
