/*
 * Attribute storing one fields string as given, without splitting it.
 */
using System;

namespace JALNERO.Core.Attributes
{
    class HideEditorFieldsAttribute : Attribute
    {
        public string fields;

        public HideEditorFieldsAttribute(string fields)
        {
            this.fields = fields;
        }
    }
}
