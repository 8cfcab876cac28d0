/// <summary>
/// Running light actions: flash, steady, or fade.
/// </summary>
public enum RunningLightActions
{
    Flash,
    Steady,
    Fade
}
