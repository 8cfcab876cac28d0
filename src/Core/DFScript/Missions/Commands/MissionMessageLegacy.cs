using JALNERO.Core.Attributes;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Common;
using UnityEngine;

namespace JALNERO.Core.DFScript.Missions.Commands
{
    /// <summary>
    /// Older form of MissionMessage: the sender is always an item group and the portrait comes
    /// from it. The audio file is read only when a third parameter is stored.
    /// </summary>
    [DustFleetEditorDoc("Shows the player a message from an item group.")]
    public class MissionMessageLegacy : BaseCommand
    {
        [ExposeInEditor]
        [DustFleetEditorDoc("The item group the message comes from")]
        [MapsToParameter(0)]
        [ValidationIsRequiredField]
        [EditorFieldName("Sender")]
        public ItemGroupData itemGroup;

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
