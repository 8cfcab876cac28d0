/*
 * Declares the parameters of the command that orders an item group through a wormhole. Slot 0
 * holds the group and slot 1 the wormhole kind. Slot 2 holds a specific star system wormhole,
 * which the editor shows only when the kind is PresetSystemWormhole.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Tell an item group to head to and go through a wormhole.")]
    public class UseWormhole : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group to give the order to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        /// <summary>
        /// An enum with no initializer, so a missing slot is filled with the name of its zero
        /// value.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The wormhole to target: Allied, Enemy, Neutral. They will always be available, although the game will assign wormholes as best it can if the requested wormhole does not exist. That can mean that all three types will refer to the same wormhole in extreme situations, such as there being only one.")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public CommandWormholeTypes wormholeType;

        [ExposeInEditor]
        [DustFleetEditorDoc("The specific wormhole reference (requires a starmap to be specified for this mission)")]
        [MapsToParameter(2)]
        [EditorShowIf("wormholeType", CommandWormholeTypes.PresetSystemWormhole)]
        public Starmap.StarSystem destinationWormhole;
    }
}
