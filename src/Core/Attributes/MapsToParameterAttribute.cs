/*
 * Attribute that records a single integer index, given through its only constructor.
 */
namespace JALNERO.Core.Attributes
{
    public class MapsToParameterAttribute : System.Attribute
    {
        public int index;

        public MapsToParameterAttribute(int index)
        {
            this.index = index;
        }
    }
}
