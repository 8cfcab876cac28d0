/*
 * Holds one setting, a flag at parameter 0 for whether the fast forward button stays available; it
 * is true when an instance is constructed.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Set the focus object for the camera.")]
    public class ResetGameSpeed : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Whether the fast forward button should be available or not.")]
        [MapsToParameter(0)]
        [EditorFieldName("")]
        public bool fastForwardButton = true;
    }
}
