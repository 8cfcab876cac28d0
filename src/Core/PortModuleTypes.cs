/*
 * Module types a port can take; None is the last member.
 */
namespace JALNERO.Core
{
    public enum PortModuleTypes
    {
        Combat,
        Support,
        Industrial,
        Shipyard,
        Technology,
        None
    }
}
