/*
 * Measures map time as seconds since a start mark; startFromClockTime moves the mark back, so
 * loading 30 at Time.time 100 sets it to 70.
 */
using JALNERO.Core.Events.Args;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    public class MapClockService : Service<MapClockService>
    {
        float startedAt;
        public void start()
        {
            startedAt = Time.time;
        }
        
        public void startFromClockTime(float loadedClockTime)
        {
            startedAt = Time.time - loadedClockTime;
        }

        public float getMapTime()
        {
            return Time.time - startedAt;
        }
    }
}
