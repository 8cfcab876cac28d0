/// <summary>
/// Two running light states, Off and On; Off is the default.
/// </summary>
public enum RunningLightStates
{
    Off,
    On
}
