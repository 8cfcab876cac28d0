/*
 * Holds the two settings of a cutscene-playing command: a Timeline asset at parameter 0 and a skip
 * flag at parameter 1, both exposed in the editor.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using UnityEngine;
using UnityEngine.Timeline;
namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Play a cutscene.")]
    public class PlayCutscene : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Cutscene asset name")]
        [MapsToParameter(0)]
        public TimelineAsset cutScene;

        /// <summary>
        /// Starts as true, so a new command subtracts skipped time unless this is cleared.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("If this cutscene is skipped, subtract the remaining time from queued commands")]
        [MapsToParameter(1)]
        public bool skipTime = true;
    }
}
