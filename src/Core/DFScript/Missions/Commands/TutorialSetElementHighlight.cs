/*
 * Declares the two required parameters of the command that sets a named element's highlight: the
 * element name in slot 0 and the highlighted flag in slot 1.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Sets element to highlight/not highlight")]
    public class TutorialSetElementHighlight : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The element name")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Element name")]
        public string elementName;

        [ExposeInEditor]
        [DustFleetEditorDoc("It's highlighted state")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Highlighted")]
        public bool highlighted;
    }
}
