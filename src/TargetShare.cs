/// <summary>
/// Whether a target is shared freely or taken exclusively.
/// </summary>
public enum TargetShare
{
    Free,
    Exclusive
}
