/// <summary>
/// Flight models: capital ship, fighter, or missile; CapitalShip is the default.
/// </summary>
public enum FlightModes
{
    CapitalShip,
    Fighter,
    Missile
}
