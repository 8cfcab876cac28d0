using System;

using UnityEngine;

namespace JALNERO.Core.DFScript.Exceptions {
    /// <summary>
    /// Signals that a command name, formatted into the pool pattern, resolved to no type;
    /// CommandInfo throws it naming the attempted type.
    /// </summary>
    public class UnknownCommandException : Exception {
        public UnknownCommandException() {}
        public UnknownCommandException(string message) : base(message) {}
        public UnknownCommandException(string message, Exception innerException) : base(message, innerException) {}
    }
}
