/*
 * Lists the finer movement actions a ship AI can perform, including queued variants of hangar
 * docking, jumping out and surface docking, and several attack movement styles; None is the zero
 * value.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum MoveActions
    {
        None,
        ToPosition,
        ToPositionBackwards,
        DockHangar,
        DockHangarQueue,
        JumpOut,
        JumpOutQueue,
        Intercept,
        DockSurfaceQueue,
        DockSurface,
        DockedSurface,
        UnDockSurface,
        Formation,
        FormationShapeSet,
        Launch,
        Jump,
        AttackOrbit,
        AttackRun,
        AttackRunDecay,
        AttackHoming,
        AttackRanged,
        Guard
    }
}
