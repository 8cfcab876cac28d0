/*
 * Contract for UI animations that can jump to start or end state, or play forwards or backwards.
 */
namespace JALNERO.UI.Animation
{
    public interface IGBAnimation
    {
        void StartState();
        void EndState();
        void Play();
        void PlayBackwards();
    }
}
