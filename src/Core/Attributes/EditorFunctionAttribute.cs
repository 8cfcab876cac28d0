/*
 * Attribute that may be applied several times to one method or class. Each instance stores its
 * functionName and functionInternalName strings exactly as given.
 */
using System;

namespace JALNERO.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class EditorFunctionAttribute : Attribute
    {
        public string functionName;
        public string functionInternalName;

        public EditorFunctionAttribute(string functionName, string functionInternalName)
        {
            this.functionName = functionName;
            this.functionInternalName = functionInternalName;
        }
    }
}
