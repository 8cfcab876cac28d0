/*
 * Declares the parameters of the tutorial message command. Slot 0 holds the localized multiline
 * text, slot 1 optional audio and slot 2 a related trigger. Slot 3 is showButton, and the
 * localized button label in slot 4 is shown in the editor only when it is true.
 */
using UnityEngine;
using UnityEngine.Events;

using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;

namespace JALNERO.Core.DFScript.Missions.Commands {
    [DustFleetEditorDoc("Shows the player a tutorial message.")]
    public class TutorialMessage : BaseCommand {
        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the message")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [LocalizedTextField]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        public string messageText;

        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the message")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;

        [ExposeInEditor]
        [DustFleetEditorDoc("A trigger that the message relates to. The message will not be shown if the trigger is completed or failed, or deactivated after being active.")]
        [MapsToParameter(2)]
        public DFScriptController.TriggerData relatesToTrigger;

        /// <summary>
        /// Defaults to false, so the label field stays hidden until this is set; a missing slot is
        /// filled with "False".
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Display a button on the tutorial message")]
        [MapsToParameter(3)]
        public bool showButton;

        [ExposeInEditor]
        [DustFleetEditorDoc("Text for the tutorial message button")]
        [MapsToParameter(4)]
        [EditorShowIf("showButton",true)]
        [LocalizedTextField]
        public string buttonText;
    }
}
