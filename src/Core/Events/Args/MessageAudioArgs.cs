/*
 * Event payload carrying an audio clip plus a source info string.
 */
using UnityEngine;

namespace JALNERO.Core.Events.Args
{
    public class MessageAudioArgs : System.EventArgs
    {
        public string sourceInfo { get; set; }
        public AudioClip audioFile { get; set; }
    }
}
