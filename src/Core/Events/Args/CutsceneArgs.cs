/*
 * Event payload describing a timeline cutscene to play, with a parent object, track contents and
 * timing options.
 */
using System.Collections.Generic;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using UnityEngine.Timeline;

namespace JALNERO.Core.Events.Args
{
    public class CutsceneArgs : System.EventArgs
    {
        public TimelineAsset cutscene { get; set; }
        public GameObject parent { get; set; }
        public Dictionary<string, List<ShipStock>> animationTrackItems;
        /// <summary>
        /// Plain public field rather than a property; Object resolves to UnityEngine.Object here,
        /// since only UnityEngine is imported.
        /// </summary>
        public List<Object> animationTrackBindings;
        public bool parentForWholeScene { get; set; }
        public bool skipTime { get; set; }
        public double secondsRemaining { get; set; }
    }
}
