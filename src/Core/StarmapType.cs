namespace JALNERO.Core;

/// <summary>
/// Uses a file-scoped namespace, which needs C# 10 or later. Sector is the default.
/// </summary>
public enum StarmapType
{
    Sector,
    Hub,
    Preset
}
