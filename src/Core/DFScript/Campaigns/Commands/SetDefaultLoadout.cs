/*
 * Bundles a faction and an item group, in slots 0 and 1, for a command that makes the ships in
 * that group the faction's default loadouts.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set all ships in the specified item group to use the suppliued loadouts by default. This affects the default choices in other item groups, as well as the ships built by the AI.")]
    [HideEditorFields("delay")]
    public class SetDefaultLoadout : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Faction you want to set the default loadout for.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        /// <summary>
        /// Slot 1. The one-entry-per-ship-type rule in the doc text is left to whoever builds the
        /// group; no field here enforces it.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group containing ships with loadouts to set as defaults. Only one entry per ship type should be included in the item group.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Item group")]
        public ItemGroupData itemGroup;
    }
}
