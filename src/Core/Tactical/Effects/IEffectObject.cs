/*
 * Contract for effects that can be activated, deactivated, and given a duration.
 */
namespace JALNERO.Core.Tactical.Effects
{
    public interface IEffectObject
    {
        void activate();
        void deactivate();
        void setDuration(float duration);
    }
}
