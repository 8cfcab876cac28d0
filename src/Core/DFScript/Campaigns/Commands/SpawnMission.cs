/*
 * Holds a mission in slot 0 and a location in slot 1, both required, for a command that places
 * that mission at the chosen star system.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using JALNERO.Core.DFScript.Common.ProxyTypes;


namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Spawns the specified mission")]
    public class SpawnMission : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The mission to spawn")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Mission")]
        [IsMissionField]
        public MissionData mission;

        /// <summary>
        /// Slot 1 is tagged IsLocationField, matching the IsMissionField tag on the mission field.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Where to spawn it")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Location")]
        [IsLocationField]
        public StarSystemAny starSystem;
    }
}
