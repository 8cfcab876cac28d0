/*
 * Three states of a campaign condition; Incomplete is the zero value and so the default.
 */
namespace JALNERO.Core.DFScript.Campaigns
{
    public enum ConditionState
    {
        Incomplete,
        Complete,
        Failed
    }
}
