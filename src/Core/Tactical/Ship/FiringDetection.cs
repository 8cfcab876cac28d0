namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Various options for how a projectile detects that it has hit a 'target', i.e., is close enough to it to explode or be destroyed.
    /// </summary>
    public enum FiringDetection
    {
        /// <summary>
        /// None is zero, so an unset mode neither destroys itself nor damages anything.
        /// </summary>
        None, // does not destroy itself or damage anything
        Friendly, // destroys itself or damages anything that hits it
        Target // destroys itself or damages only gameobjects tagged to attack
    }
}
