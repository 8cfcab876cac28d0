/*
 * Attribute holding an optional title string that is empty unless one is given.
 */
namespace JALNERO.Core.Attributes
{
    internal class StatUnpackAttribute : System.Attribute
    {
        public string title = "";

        public StatUnpackAttribute(string title = "")
        {
            this.title = title;
        }
    }
}
