/// <summary>
/// Preferred attack hemispheres: any, dorsal, or ventral; Any is the default.
/// </summary>
public enum PreferredAttackHemispheres
{
    Any,
    Dorsal,
    Ventral
}
