using System.Collections.Generic;
using JALNERO.Core.Events.Args;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using UnityEngine.Playables;

namespace JALNERO.Core.Tactical.AnimationTools
{
    /// <summary>
    /// Prepares a cutscene timeline on the camera's director before it plays. Each output of the
    /// timeline is bound, in this order of preference: to the ship of the mission's animation
    /// track of the same name (the ship is put under animation override; CameraPosition takes it
    /// off again when the cutscene ends), to the camera when the output is a camera track, or to
    /// the next of the caller's explicit bindings.
    /// </summary>
    public static class DFAnimationScene
    {
        public static void configure(CutsceneArgs args, PlayableDirector director, GameObject cameraObject)
        {
            director.playableAsset = args.cutscene;
            if (args.cutscene == null)
            {
                return;
            }

            int nextBinding = 0;
            foreach (PlayableBinding output in args.cutscene.outputs)
            {
                if (output.sourceObject == null)
                {
                    continue;
                }

                string trackName = output.streamName ?? "";

                List<ShipStock> trackShips;
                if (args.animationTrackItems != null && args.animationTrackItems.TryGetValue(trackName, out trackShips) && trackShips != null && trackShips.Count > 0 && trackShips[0].ops != null)
                {
                    trackShips[0].ops.activateAnimationOverride();
                    director.SetGenericBinding(output.sourceObject, trackShips[0].ops.gameObject);
                }
                else if (trackName.Contains("Camera") && cameraObject != null)
                {
                    Animator cameraAnimator = cameraObject.GetComponent<Animator>();
                    if (cameraAnimator != null)
                    {
                        director.SetGenericBinding(output.sourceObject, cameraAnimator);
                    }
                    else
                    {
                        director.SetGenericBinding(output.sourceObject, cameraObject);
                    }
                }
                else if (args.animationTrackBindings != null && nextBinding < args.animationTrackBindings.Count)
                {
                    director.SetGenericBinding(output.sourceObject, args.animationTrackBindings[nextBinding]);
                    nextBinding++;
                }
            }
        }
    }
}
