using UnityEngine;

/// <summary>
/// A navigation light on a hull: steady, flashing (on for flashOn seconds every flashPeriod) or
/// fading. Visual only; the capture tools remove these objects.
/// </summary>
public class RunningLight : MonoBehaviour
{
    public RunningLightActions action = RunningLightActions.Flash;
    public RunningLightStates state = RunningLightStates.On;
    public float flashPeriod = 2f;
    public float flashOn = 0.2f;
    public float offset = 0f;

    void Update()
    {
        if (action == RunningLightActions.Steady || flashPeriod <= 0f)
        {
            state = RunningLightStates.On;
            return;
        }

        float phase = Mathf.Repeat(Time.time + offset, flashPeriod);
        state = phase < flashOn ? RunningLightStates.On : RunningLightStates.Off;
    }
}
