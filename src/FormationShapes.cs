/// <summary>
/// Formation shapes, with Unset as the last member rather than the default.
/// </summary>
public enum FormationShapes
{
    Line,
    Wall,
    Cross,
    Claw,
    Delta,
    Parade,
    Crocodile,
    Unset
}
