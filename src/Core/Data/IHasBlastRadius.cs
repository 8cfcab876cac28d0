/*
 * Contract exposing a blast's radius, its radius time, and the effect it applies.
 */
namespace JALNERO.Core.Data
{
    public interface IHasBlastRadius
    {
        float GetRadiusTime();

        float GetRadius();

        Effect GetEffect();
    }
}
