/*
 * Fuse kinds: none, timed, or proximity; None is the zero value.
 */
namespace JALNERO.Core.Data
{
    public enum Fuse
    {
        None,
        Timer,
        Proximity
    }
}
