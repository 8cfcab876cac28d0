/*
 * Seven kinds of mission condition, from destroying or capturing targets to keeping at least one
 * ship.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum ConditionType
    {
        DestroyTargets,
        CaptureTargets,
        DestroyAllFaction,
        DefendTargets,
        ApproachTargets,
        DestroyAllTurrets,
        HaveAtLeastOneShip
    }
}
