/*
 * Attribute that keeps the field names passed to it as params arguments in one public array.
 */
namespace JALNERO.Core.Attributes
{
    internal class JSONOutputSkipAttribute : System.Attribute
    {
        public string[] fieldNames;

        public JSONOutputSkipAttribute(params string[] fieldNames)
        {
            this.fieldNames = fieldNames;
        }
    }
}
