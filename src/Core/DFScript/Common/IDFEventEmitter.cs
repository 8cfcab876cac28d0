/*
 * Contract for objects that report the names of the events they emit.
 */
namespace JALNERO.Core.DFScript.Common
{
    public interface IDFEventEmitter
    {
        string[] getEventNames();
    }
}
