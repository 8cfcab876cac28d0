/*
 * Mission command data naming the one trigger to activate. Its single required parameter, in slot
 * 0, holds a trigger node from the script.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    [DustFleetEditorDoc("Activates the specified trigger.")]
    public class ActivateTrigger : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The trigger to activate")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Trigger")]
        public DFScriptController.TriggerData missionTrigger;
    }
}
