/*
 * Orders a mission condition can give: move, intercept, attack, or drill.
 */
namespace JALNERO.Core.DFScript.Missions.Conditions
{
    public enum ConditionOrderType
    {
        MoveToPosition,
        Intercept,
        Attack,
        Drill
    }
}
