namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// Marks a ship part that is drawn on the ship's model (turrets and the like), so fitting and
    /// ship UIs can find them with GetComponentsInChildren and highlight those that are also
    /// IHighlightable.
    /// </summary>
    public interface IVisiblePart
    {
    }
}
