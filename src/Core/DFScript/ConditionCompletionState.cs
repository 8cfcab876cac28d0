/*
 * Three completion states of a condition; Incomplete is the zero value and so the default.
 */
namespace JALNERO.Core.DFScript
{
    public enum ConditionCompletionState
    {
        Incomplete,
        Complete,
        Failed
    }
}
