/*
 * Contract for components started by an explicit manualStart call.
 */
namespace JALNERO.Core.Tactical.Ship
{
    public interface IManualStart
    {
        void manualStart();
    }
}
