/*
 * Holds one required flag for a command that turns guided mode on or off; while it is on, per the
 * class doc, only highlighted items and message buttons accept clicks.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Guided mode allows only highlighted items and message buttons to be clicked.")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class TutorialSetGuidedMode : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Switch guided mode on to only allow highlighted items and message buttons to be clickable.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Guided mode")]
        public bool guidedMode;
    }
}
