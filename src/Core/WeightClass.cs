namespace JALNERO.Core
{
    /// <summary>
    /// Station is zero, so default(WeightClass) is Station. Turret is the last member.
    /// </summary>
    public enum WeightClass
    {
        /// <summary>
        /// HUB class, not variable, not changeable
        /// </summary>
        Station,

        /// <summary>
        /// Not attachable as a turret, yet.  VARIABLE class
        /// </summary>
        Carrier,
        Cruiser,
        Frigate,
        Corvette,
        Fighter,
        Missile,
        Projectile,

        /// <summary>
        /// Carrier or HUB heavy, Cruiser, Frigate, Corvette light, Fighter
        /// </summary>
        Turret
    }
}
