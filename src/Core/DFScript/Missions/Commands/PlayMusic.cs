/*
 * Describes a music command as data: a required track name at parameter 0 and a queueing flag at
 * parameter 1, both exposed in the editor under display names.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Play a named music track.")]
    public class PlayMusic : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The music track to play")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Track name")]
        public string trackName;

        /// <summary>
        /// Has no initializer, so it starts as false.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Whether to wait for the current on to finish before playing the next one")]
        [MapsToParameter(1)]
        [EditorFieldName("Play after current")]
        public bool playNext;
    }
}
