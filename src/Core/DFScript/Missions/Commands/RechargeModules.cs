/*
 * Carries the target of a module-recharge command: an item group at parameter 0 and, at parameter
 * 1, a flag for recharging every station module. Neither field is marked as required.
 */
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.Attributes;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Recharge the modules of ships or stations.")]
    public class RechargeModules : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The ship(s) you are recharging modules on")]
        [MapsToParameter(0)]
        [EditorFieldName("")]
        public ItemGroupData itemGroup;

        [ExposeInEditor]
        [DustFleetEditorDoc("Whether or not to recharge all station modukes")]
        [MapsToParameter(1)]
        [EditorFieldName("Recharge all station modules")]
        public bool rechargeAllStationModules;
    }
}
