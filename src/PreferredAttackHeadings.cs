/// <summary>
/// Preferred attack headings: frontal, broadside, or orbiting broadside.
/// </summary>
public enum PreferredAttackHeadings
{
    Frontal,
    Broadside,
    BroadsideOrbit
}
