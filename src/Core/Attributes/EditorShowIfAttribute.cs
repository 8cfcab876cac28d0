/*
 * Attribute, allowed several times on one field, that stores a field name, an operator and a
 * comparison value or array. doOp then decides whether a given field value passes that test.
 */
using System;

namespace JALNERO.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EditorShowIfAttribute : Attribute
    {
        public string field;
        public string value;
        public int[] intArrayValue;
        public string[] stringArrayValue;
        public string op;

        /// <summary>
        /// The value is turned into text with ToString, so valueObj must not be null, and every
        /// comparison in doOp is a string comparison.
        /// </summary>
        public EditorShowIfAttribute(string field, object valueObj)
        {
            this.field = field;
            value = valueObj.ToString();
            op = "==";
        }

        /// <summary>
        /// op is stored as given, but doOp only knows "==" and "!="; any other operator makes every
        /// check fail.
        /// </summary>
        public EditorShowIfAttribute(string field, string op, object valueObj)
        {
            this.field = field;
            value = valueObj.ToString();
            this.op = op;
        }

        /// <summary>
        /// In this int-array form, doOp passes when the field value parses to any element of the
        /// array.
        /// </summary>
        public EditorShowIfAttribute(string field, int[] valueObj)
        {
            this.field = field;
            intArrayValue = valueObj;
            op = "==";
        }

        public EditorShowIfAttribute(string field, string[] valueObj)
        {
            this.field = field;
            stringArrayValue = valueObj;
            op = "==";
        }

        /// <summary>
        /// For "==" an int array is checked first, then a string array, then value. For example,
        /// intArrayValue {1, 3} accepts "3", rejects "2", and rejects non-numeric text such as
        /// "abc". "!=" compares only against value, and an unknown op returns false.
        /// </summary>
        public bool doOp(string fieldValue)
        {
            switch (op)
            {
                case "==":
                    if (intArrayValue != null)
                    {
                        if (!Int32.TryParse(fieldValue, out int intValue))
                        {
                            return false;
                        }

                        for (int i = 0; i < intArrayValue.Length; i++)
                        {
                            if (intArrayValue[i] == intValue)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                    
                    if (stringArrayValue != null)
                    {
                        for (int i = 0; i < stringArrayValue.Length; i++)
                        {

                            if (stringArrayValue[i] == fieldValue)
                            {
                                return true;
                            }
                        }

                        return false;
                    }

                    return fieldValue == value;
                case "!=":
                    return fieldValue != value;
            }

            return false;
        }
    }
}
