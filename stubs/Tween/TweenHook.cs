// Stand-in frame-loop hook for LeanTween: the frame loop (stubs/UnityEngine/Core) calls
// Hooks.stepTweens() every frame; this advances LeanTween's tweens (at most once per frame).
namespace UnityEngine.StandIn
{
    internal static partial class Hooks
    {
        /// <summary>Called by the frame loop every frame: advances LeanTween (once per frame).</summary>
        static partial void stepTweens()
        {
            LeanTween.update();
        }
    }
}
