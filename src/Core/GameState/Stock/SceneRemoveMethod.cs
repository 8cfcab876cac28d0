namespace JALNERO.Core.GameState.Stock
{
    /// <summary>
    /// Describes various mechanisms by which an object is removed from the battlefield.
    /// </summary>
    public enum SceneRemoveMethod
    {
        /// <summary>
        /// Jumps to hyperspace
        /// </summary>
        ToHyperspace,

        /// <summary>
        /// Docks into something and is no longer visible.
        /// </summary>
        Dock,

        /// <summary>
        /// Dies in battle
        /// </summary>
        Destroyed
    }
}
