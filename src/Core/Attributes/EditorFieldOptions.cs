/*
 * Attribute carrying an array of EditorFieldOption values, whose only member is MultilineInput.
 * The value, intArrayValue, stringArrayValue and op fields are not set by the constructor, so they
 * keep their defaults unless assigned.
 */
using System;

namespace JALNERO.Core.Attributes
{
    public class EditorFieldOptions : Attribute
    {
        public EditorFieldOptions.EditorFieldOption[] options;
        public string value;
        public int[] intArrayValue;
        public string[] stringArrayValue;
        public string op;

        public EditorFieldOptions(EditorFieldOptions.EditorFieldOption[] options)
        {
            this.options = options;
        }

        public enum EditorFieldOption
        {
            MultilineInput
        }
    }
}
