/// <summary>
/// Firing modes: all barrels together or sequentially; AllBarrels is the default.
/// </summary>
public enum FireModes
{
    AllBarrels,
    Sequential
}
