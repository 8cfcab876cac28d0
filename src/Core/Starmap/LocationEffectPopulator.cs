/*
 * Scatters location effects over the star map. For each registered effect, every system that
 * allows a station rolls once against the effect's frequency. A hit adds the effect to that
 * system's list, so one system can gain several effects.
 */
using JALNERO.Core.Data;
using UnityEngine;

namespace JALNERO.Core.Starmap
{
    public class LocationEffectPopulator
    {
        public AnimationCurve effectShape;
        public float maxDistanceFromPlayer = 1f;

        public float minDistanceFromPlayer;

        public void populateRandomly(StarMap starMap)
        {
            if (starMap != null && starMap.startingSystem != null)
            {
                // The curve is reset to a flat 1 on every call, so the distance coefficient has no
                // effect and the chance equals frequency; e.g. 0.1 adds the effect to about one in
                // ten buildable systems.
                effectShape = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
                var homeSystem = starMap.startingSystem;
                var distToStart = Vector2.Distance(homeSystem.coords, starMap.getMostDistantSystemFrom(homeSystem).coords);
                foreach (var locationEffect in LocationEffect.list)
                {
                    for (var i = 0; i < starMap.starSystems.Count; i++)
                        if (starMap.starSystems[i].canBuildStationHere)
                        {
                            var distCoef = Vector2.Distance(starMap.starSystems[i].coords, homeSystem.coords) / distToStart;
                            var placementWeight = effectShape.Evaluate(distCoef) * locationEffect.Value.frequency;
                            if (Random.Range(0f, 1f) < placementWeight)
                            {
                                starMap.starSystems[i].locationEffects.Add(locationEffect.Value);
                            }
                        }
                }
            }
        }
    }
}
