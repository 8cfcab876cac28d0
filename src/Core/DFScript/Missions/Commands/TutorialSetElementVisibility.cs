/*
 * Declares the two required parameters of the command that sets a named element's visibility: the
 * element name in slot 0 and the flag in slot 1, which defaults to false.
 */
using UnityEngine;
using UnityEngine.Events;

using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Sets element to visible/invisible")]
    public class TutorialSetElementVisibility : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The element name")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Element name")]
        public string elementName;

        [ExposeInEditor]
        [DustFleetEditorDoc("It's visibility")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("Visibility")]
        public bool visibility;
    }
}
