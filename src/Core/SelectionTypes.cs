namespace JALNERO.Core
{
    /// <summary>
    /// This is the mode of interaction is selected, which defines how we interpret clicking, or cursors
    /// </summary>
    public enum SelectionTypes
    {
        /// <summary>
        /// We're just greyed out
        /// </summary>
        None,

        /// <summary>
        /// Free for all movement, attack and info
        /// </summary>
        Select,

        /// <summary>
        /// Directed movement, with right-click as primary 
        /// </summary>
        Move,

        /// <summary>
        /// Directed attack, also uses right-click as primary, but alt-drag used to customise details like positioning, bracketing
        /// </summary>
        Attack,

        /// <summary>
        /// Currently we're just using a raw gameobject extracted from the physics raycast
        /// </summary>
        Hover,
        /// <summary>
        /// None is the zero value, so an unset selection type means the greyed-out mode.
        /// </summary>
        HoverPart,
        Focus
    }
}
