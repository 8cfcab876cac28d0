/*
 * Attribute that stores the one shortName string passed to its constructor, unchanged.
 */
using System;

namespace JALNERO.Core.Attributes
{
    public class EditorFieldNameAttribute : Attribute
    {
        public string shortName;

        public EditorFieldNameAttribute(string shortName)
        {
            this.shortName = shortName;
        }
    }
}
