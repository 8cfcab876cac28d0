/*
 * Contract giving an attachable item's port size, module type, and whether it is meant for
 * stations.
 */
namespace JALNERO.Core.Data
{
    public interface IGameDataAttachable
    {
        PortSizes getPortSize();

        PortModuleTypes getModuleType();

        bool forStation();
    }
}
