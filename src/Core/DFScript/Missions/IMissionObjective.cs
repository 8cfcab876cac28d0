/*
 * A mission condition that also exposes an inner condition and its text.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public interface IMissionObjective: IMissionCondition
    {
        IMissionCondition getCondition();
        string getText();
    }
}
