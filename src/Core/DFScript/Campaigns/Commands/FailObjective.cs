/*
 * Campaign command data naming the one objective to mark failed. Its single required parameter, in
 * slot 0, holds an objective node from the script.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Marks the named objective as failed.")]
    public class FailObjective : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The objective to fail")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Objective")]
        public DFScriptController.ObjectiveData campaignObjective;
    }
}
