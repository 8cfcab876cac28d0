/*
 * Public attribute that keeps the reference to the field-name array handed to its constructor.
 */
namespace JALNERO.Core.Attributes
{
    public class LocalizeCancelAttribute : System.Attribute
    {
        public string[] fieldNames;

        public LocalizeCancelAttribute(string[] fieldNames)
        {
            this.fieldNames = fieldNames;
        }
    }
}
