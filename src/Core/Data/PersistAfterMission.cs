/*
 * Whether an item persists after a mission: no, only in hyperspace, or always.
 */
namespace JALNERO.Core.Data
{
    public enum PersistAfterMission
    {
        No,
        IfInHyperSpace,
        Yes
    }
}
