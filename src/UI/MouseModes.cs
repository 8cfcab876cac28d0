namespace JALNERO.UI
{
    /// <summary>
    /// This handles the main mouse mode, e.g., left-click is 'select'.  This is separate from the submode, which currently covers specific modifiers of mouse modes.
    /// </summary>
    public enum MouseModes
    {
        /// <summary>
        /// None is the zero value and so the default. Submodes are kept in a separate enum.
        /// </summary>
        None,
        Ready,
        Move,
        MoveVertical,
        Attack,
        Rotate,
        Wormhole,
        Dock,
        Capture,
        Mine,
        AttackTurrets,
        Repair,
        Focus,
        Guard,
        Busy,
        RallyPoint,
        MoveDirection
    }
}
