/*
 * Declares a marker attribute that carries no data, so only its presence on a member can be
 * detected.
 */
namespace JALNERO.Core.Attributes
{
    internal class IsLocationFieldAttribute : System.Attribute
    {
        public IsLocationFieldAttribute()
        {
        }
    }
}
