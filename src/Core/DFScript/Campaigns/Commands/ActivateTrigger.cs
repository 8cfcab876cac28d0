using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    /// <summary>
    /// The trigger is parameter 0 and required. Missions.Commands has a command of the same name.
    /// </summary>
    [DustFleetEditorDoc("Activates the named trigger.")]
    public class ActivateTrigger : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The trigger to activate")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Trigger")]
        public DFScriptController.TriggerData campaignTrigger;
    }
}
