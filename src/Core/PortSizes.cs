namespace JALNERO.Core
{
    public enum PortSizes
    {
        /// <summary>
        /// None is zero and sizes ascend by value, but Station follows SuperHeavy, so Station
        /// compares highest.
        /// </summary>
        None,

        /// <summary>
        /// Small arms / utility
        /// </summary>
        Fighter,

        /// <summary>
        /// AutoCannon, Missile launchers
        /// </summary>
        Light,

        /// <summary>
        /// ProtonCannon, Railgun
        /// </summary>
        Medium,

        /// <summary>
        /// Explosive Cannon, Beam
        /// </summary>
        Heavy,
        SuperHeavy,

        /// <summary>
        /// Essentially a mediumm slot for a carrier or capital - used by defence platforms
        /// </summary>
        Station
    }
}
