/*
 * Describes a camera cutscene played on a target. Its five editor-exposed fields map in
 * declaration order to parameters 0 through 4: an item group or a wormhole, the Timeline asset,
 * whether to stay parented to the item, and whether skipping shortens queued commands. None of the
 * fields is marked required, and no EditorShowIf links them, so the editor shows all of them
 * together.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;
using UnityEngine;
using UnityEngine.Timeline;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Play a simple camera cutscene on the selected item group.")]
    public class PlaySimpleCutscene : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to play the cutscene on")]
        [MapsToParameter(0)]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole to play the cutscene on (overrides item group) (requires a starmap to be specified for this mission)")]
        [MapsToParameter(1)]
        public StarSystem sourceWormhole;

        [ExposeInEditor]
        [DustFleetEditorDoc("Cutscene asset name")]
        [MapsToParameter(2)]
        public TimelineAsset cutScene;

        [ExposeInEditor]
        [DustFleetEditorDoc("Whether to stay with the object or not")]
        [MapsToParameter(3)]
        public bool parentToItem;

        /// <summary>
        /// Initialized to true, like the flag of the same name in PlayCutscene.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("If this cutscene is skipped, subtract the remaining time from queued commands")]
        [MapsToParameter(4)]
        public bool skipTime = true;
    }
}
