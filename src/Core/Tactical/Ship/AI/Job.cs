/*
 * Lists the job kinds a ship AI can hold, from attacking and moving to docking, mining, repairing
 * and guarding; None is the zero value.
 */
namespace JALNERO.Core.Tactical.Ship.AI
{
    public enum Job
    {
        None,
        Attack,
        AttackPart,
        Intercept,
        MoveToPosition,
        MoveToPositionBackwards,
        Dock,
        Launch,
        Jump,
        Capture,
        JoinFormation,
        FormationShapeSet,
        UnDockSurface,
        Mine,
        ResourceDropoff,
        RepairHull,
        RepairPart,
        Guard
    }
}
