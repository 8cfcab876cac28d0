namespace JALNERO.Core.GameState.Stock
{
    /// <summary>
    /// Active is zero. The hidden variants are separate members, so a check for Active or
    /// Hyperspace alone misses them.
    /// </summary>
    public enum StockItemStatus
    {
        /// <summary>
        /// Added to the battlefield
        /// </summary>
        Active,

        /// <summary>
        /// This ship is not currently in the scene.  It's either at the market, or in hyperspace.
        /// </summary>
        Market,

        /// <summary>
        /// Part of a fleet in hyperspace
        /// </summary>
        Hyperspace,

        /// <summary>
        /// Available for something else at a hub, such as shipyard, engineering etc.  Greyed out, not usable.
        /// </summary>
        Storage,

        /// <summary>
        /// In the player's squadron of owned ships  and docked to a mothership, but not currently in the battle.
        /// </summary>
        Docked,

        /// <summary>
        /// Destroyed, Null and Erased are distinct values, so each check must name the one it
        /// means.
        /// </summary>
        Destroyed,

        Null,

        Erased,

        /// <summary>
        /// 
        /// Means it's in the battle, but hidden until the mission activates it - softly spawned in into this battle
        /// 
        /// </summary>
        Active_HiddenDuringMission,
        /// <summary>
        /// 
        /// means it's in hyperspace, but not on the starmap until the mission activates it - softly spawned in into hyperspace
        /// 
        /// </summary>
        Hyperspace_HiddenDuringMission
    }
}
