// Stand-in for DOTween (namespace DG.Tweening): imported by a few game files that call nothing
// from it, so only the namespace exists.
namespace DG.Tweening
{
    /// <summary>Placeholder so the namespace exists; the game calls no DOTween member.</summary>
    public static class DOTween { }
}
