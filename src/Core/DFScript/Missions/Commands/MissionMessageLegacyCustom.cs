using JALNERO.Core.Attributes;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    /// <summary>
    /// Older form of MissionMessage whose sender is a source filter such as
    /// "find:&lt;faction id&gt;:&lt;weight class&gt;" or "special:fleetcommand". The audio file is
    /// read only when a third parameter is stored.
    /// </summary>
    [DustFleetEditorDoc("Shows the player a message from a custom source.")]
    public class MissionMessageLegacyCustom : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("Who the message comes from: find:<faction id>:<weight class> for the first matching ship, or special:fleetcommand")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Sender")]
        public string messageSource;

        [ExposeInEditor]
        [DustFleetEditorDoc("The content of the message")]
        [MapsToParameter(1)]
        [ValidationIsRequiredField]
        [EditorFieldName("")]
        [LocalizedTextField]
        [EditorFieldOptions(new EditorFieldOptions.EditorFieldOption[] { EditorFieldOptions.EditorFieldOption.MultilineInput })]
        public string messageText;

        [ExposeInEditor]
        [DustFleetEditorDoc("The audio file to play with the message")]
        [MapsToParameter(2)]
        [EditorFieldName("")]
        public AudioClip messageAudioFile;
    }
}
