/*
 * Pairs a faction with a HangarLaunchMode, in slots 0 and 1, for a command that sets the default
 * hangar mode of that faction's ships; both values are required.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Missions;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set all ships to use the selected hangar mode by default. Only applies to ships built by the AI, not spawned by item groups.")]
    [HideEditorFields("delay")]
    public class SetHangarMode : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The faction to set the mode for.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        /// <summary>
        /// Slot 1. Per the doc text, ships spawned from item groups keep their own mode and only
        /// AI-built ships take this default.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The hangar mode.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Hangar launch mode")]
        public HangarLaunchMode defaultHangarMode;
    }
}
