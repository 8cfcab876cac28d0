/*
 * Names two bar kinds, Hull and Energy; Hull is the zero value.
 */
namespace JALNERO.Core
{
    public enum Bars
    {
        Hull,
        Energy
    }
}
