/*
 * Event payload for a highlight: a target object, a style, a visibility flag and a start object.
 */
using UnityEngine;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsHighlightElement : System.EventArgs
    {
        public GameObject targetElement { get; set; }
        public HighlightType highlightType { get; set; }
        public bool show { get; set; }
        public GameObject startElement { get; set; }

        /// <summary>
        /// Three highlight styles; Confirm is value 0, so an unset highlightType reads as Confirm.
        /// </summary>
        public enum HighlightType
        {
            Confirm,
            Attention,
            MovingAttention
        }
    }
}
