/*
 * Attribute listing field names; it always holds an array, empty when the parameterless
 * constructor is used.
 */
using System;

namespace JALNERO.Core.Attributes
{
    public class ExposeInEditorAttribute : Attribute
    {
        public string[] fieldNames;

        public ExposeInEditorAttribute()
        {
            this.fieldNames = new string[]{};
        }
        
        public ExposeInEditorAttribute(string[] fieldNames)
        {
            this.fieldNames = fieldNames;
        }
    }
}
