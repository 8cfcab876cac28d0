/*
 * Holds the target faction in slot 0 and a location in slot 1 for a command that hands every ship
 * at that location to the faction.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;


namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Set all ships at a location to specified faction")]
    [HideEditorFields("delay")]
    public class SetFaction : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The faction to set the ships to")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Faction")]
        public Faction faction;

        /// <summary>
        /// Slot 1 is shown in the editor under the name Hub, though the field itself is called
        /// location.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The hub to select.")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Hub")]
        public StarSystemAny location;
    }
}
