namespace JALNERO.Core.Tactical.Ship.AI
{
    /// <summary>
    /// 
    /// These are the combat posture / priorities of the AI.
    /// </summary>
    public enum Stances
    {
        /// <summary>
        /// Balanced is the zero value and so the default stance.
        /// </summary>
        Balanced,
        Aggressive,
        Defensive
    }
}
