namespace JALNERO.Core.GameState.Stock
{
    /// <summary>
    /// Describes various mechanisms that an object can be brought into the current scene for a battle.
    /// </summary>
    public enum SceneAddMethod
    {
        /// <summary>
        /// Appears at a specific location.
        /// </summary>
        AtPosition,

        /// <summary>
        /// Appears through a wormhole.
        /// </summary>
        ByWormhole,

        /// <summary>
        /// By the time this is relevant, there should be no ships in hyperspace.  This is just a place holder.
        /// </summary>
        FromHyperspace,
        
        /// <summary>
        /// FindPosition follows FromHyperspace. AtPosition is zero and so the default add method.
        /// </summary>
        FindPosition
    }
}
