/*
 * Attribute holding one string, fqnFunction, which is left empty when the constructor gets no
 * argument.
 */
namespace JALNERO.Core.Attributes
{
    internal class LocalizationObjectSourceAttribute : System.Attribute
    {
        public string fqnFunction = "";

        public LocalizationObjectSourceAttribute(string fqnFunction = "")
        {
            this.fqnFunction = fqnFunction;
        }
    }
}
