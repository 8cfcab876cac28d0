using UnityEngine;

/// <summary>
/// Fires at most once per period of game time. Time.time is scaled, so a ticker stands still while
/// the game is paused (timeScale 0). The clock starts at the first call to tick(), not in the
/// constructor, so tickers can be created in field initialisers and constructors.
/// </summary>
public class Ticker
{
    private float tickRate;
    private float nextTickAt;
    private bool started;

    public Ticker(float seconds)
    {
        tickRate = seconds;
    }

    /// <summary>
    /// True once per period. The first call starts the clock; with fireOnFirstCall it also returns
    /// true at once, so the work runs immediately and then once per period (callers that need a
    /// result straight away pass true). Each firing schedules the next one a full period later.
    /// </summary>
    public bool tick(bool fireOnFirstCall = false)
    {
        float now = Time.time;
        if (!started)
        {
            started = true;
            nextTickAt = now + tickRate;
            return fireOnFirstCall;
        }

        if (now >= nextTickAt)
        {
            nextTickAt = now + tickRate;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The period in seconds, i.e. the game time one firing stands for.
    /// </summary>
    public float getTickRate()
    {
        return tickRate;
    }
}
