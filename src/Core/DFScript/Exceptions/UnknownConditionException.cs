using System;

using UnityEngine;

namespace JALNERO.Core.DFScript.Exceptions {
    /// <summary>
    /// Signals that a condition name with its "Condition" suffix resolved to no type;
    /// ConditionInfo.fillUnspecifiedFields throws it naming the attempted type.
    /// </summary>
    public class UnknownConditionException : Exception {
        public UnknownConditionException() {}
        public UnknownConditionException(string message) : base(message) {}
        public UnknownConditionException(string message, Exception innerException) : base(message, innerException) {}
    }
}
