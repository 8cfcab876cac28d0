/*
 * Chooses what the camera focuses on. cameraFocusTarget at parameter 0 selects between an item
 * group and a preset wormhole, and EditorShowIf shows only the matching field, itemGroup or
 * sourceWormhole, at parameters 1 and 2. distanceFromTarget at parameter 3 sets how far away the
 * camera sits.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the focus object for the camera.")]
    public class SetCameraFocus : BaseCommand
    {
        /// <summary>
        /// The EditorShowIf attributes below name this field by the string "cameraFocusTarget", so
        /// renaming it means changing those strings too.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("What type of item the camera should focus on.")]
        [MapsToParameter(0)]
        [EditorFieldName("")]
        public CameraFocusTarget cameraFocusTarget;

        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are focusing on.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorShowIf("cameraFocusTarget", CameraFocusTarget.ItemGroup)]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole reference (requires a starmap to be specified for this mission)")]
        [MapsToParameter(2)]
        [ValidationIsRequiredField]
        [EditorShowIf("cameraFocusTarget", CameraFocusTarget.PresetSystemWormhole)]
        public StarSystem sourceWormhole;

        /// <summary>
        /// Per its doc, 0 selects the default distance rather than the nearest one, and 1 the
        /// farthest.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A value between 0 and 1, with 1 being the further away. 1 is recommended for wormholes, use 0 to use the default.")]
        [MapsToParameter(3)]
        [ValidationIsRequiredField]
        public float distanceFromTarget;
    }
}
