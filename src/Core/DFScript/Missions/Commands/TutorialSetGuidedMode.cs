/*
 * Declares the single guided-mode switch in slot 0. HideEditorFields keeps the inherited delay
 * field out of the editor for this command.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Guided mode allows only highlighted items and message buttons to be clicked.")]
    [HideEditorFields("delay")]
    public class TutorialSetGuidedMode : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("Switch guided mode on to only allow highlighted items and message buttons to be clickable.")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Guided mode")]
        public bool guidedMode;
    }
}
