/// <summary>
/// Modal screens that can be open: none, station hardware, or station fitting.
/// </summary>
public enum ModalScreens
{
    None,
    StationHardware,
    StationFitting
}
