/*
 * How an attack standing order picks its targets: by item group or by rule.
 */
namespace JALNERO.Core.DFScript.Missions.Commands
{
    public enum StandingOrderAttackType
    {
        ItemGroup,
        ByRule
    }
}
