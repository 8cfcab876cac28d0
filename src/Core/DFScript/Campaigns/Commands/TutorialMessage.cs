/*
 * Collects the parts of a tutorial message shown to the player, in slots 0 to 5: its text,
 * optional audio, a related trigger and an optional button. Only the text is marked required, and
 * the button fields are shown in the editor only when showButton is true.
 */
using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Campaigns.Commands
{
    [DustFleetEditorDoc("Shows the player a tutorial message.")]
    [HideEditorFields("delay")]
    [CampaignCommandRequiresManager]
    public class TutorialMessage : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the message")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        [LocalizedTextField]
        public string messageText;
        
        /// <summary>
        /// Not marked required, so a message may have no audio.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the message")]
        [MapsToParameter(1)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;

        /// <summary>
        /// Slot 2 has no editor name or required mark. Per its doc text, a completed, failed or
        /// deactivated trigger stops the message from appearing.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("A trigger that the message relates to. The message will not be shown if the trigger is completed or failed, or deactivated after being active.")]
        [MapsToParameter(2)]
        public DFScriptController.TriggerData relatesToTrigger;
        
        [ExposeInEditor]
        [DustFleetEditorDoc("Display a button on the tutorial message")]
        [MapsToParameter(3)]
        public bool showButton;
        
        /// <summary>
        /// Marked LocalizedTextField like messageText, and hidden in the editor unless showButton
        /// is true.
        /// </summary>
        [ExposeInEditor]
        [DustFleetEditorDoc("Text for the tutorial message button")]
        [MapsToParameter(4)]
        [EditorShowIf(nameof(showButton), true)]
        [LocalizedTextField]
        public string buttonText;
        
        [ExposeInEditor]
        [DustFleetEditorDoc("Automatically close the message when the button is pressed")]
        [MapsToParameter(5)]
        [EditorShowIf(nameof(showButton), true)]
        public bool closeOnButtonPress;
    }
}
