namespace JALNERO.UI
{
    /// <summary>
    /// 
    /// This handles the sub mode, e.g., 'left-control-click' is 'move backwards'
    /// </summary>
    public enum MouseSubModes
    {
        /// <summary>
        /// None is zero, so no submode applies by default.
        /// </summary>
        None,
        Move,
        MoveBackwards,
        MoveAttack
    }
}
