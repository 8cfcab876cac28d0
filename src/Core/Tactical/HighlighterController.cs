namespace JALNERO.Core.Tactical
{
    /// <summary>
    /// The battle's highlighter, made by MapController. Outlines are drawn by the ships and parts
    /// themselves (IHighlightable); nothing in the battle asks this object for more.
    /// </summary>
    public class HighlighterController
    {
        public HighlighterController()
        {
        }
    }
}
