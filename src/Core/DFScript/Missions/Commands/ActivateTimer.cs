/*
 * Mission command data naming one timer to start. Its single required parameter, in slot 0, holds
 * a timer entry from MissionData rather than a script node.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Starts the specified timer.")]
    public class ActivateTimer : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The timer to start")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Timer")]
        public MissionData.MissionTimerData missionTimer;
    }
}
