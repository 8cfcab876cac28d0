/*
 * Kinds of subsystem: none, turret, module, or hangar item.
 */
namespace JALNERO.Core
{
    public enum SubsystemTypes
    {
        None,
        Turret,
        Module,
        HangarItem
    }
}
