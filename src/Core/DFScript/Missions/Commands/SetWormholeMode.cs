/*
 * Configures one wormhole, a required StarSystem at parameter 0, with a flag at parameter 1 for
 * whether the player can order ships into it. The flag starts as true, so a new command leaves the
 * wormhole enterable.
 */
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Starmap;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Configure settings for a specified wormhole.")]
    public class SetWormholeMode : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole reference (requires a starmap to be specified for this mission)")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Wormhole")]
        public StarSystem wormhole;

        [ExposeInEditor]
        [DustFleetEditorDoc("Whether or not the player can order ships to enter the wormhole.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Can be entered")]
        public bool canBeEntered = true;
    }
}
