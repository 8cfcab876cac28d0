namespace JALNERO.Core
{

/// <summary>
/// Sector is the default.
/// </summary>
public enum StarmapType
{
    Sector,
    Hub,
    Preset
}
}
