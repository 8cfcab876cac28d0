/*
 * A mission condition that also exposes an inner condition, with no text.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public interface IMissionTrigger : IMissionCondition
    {
        IMissionCondition getCondition();
    }
}
