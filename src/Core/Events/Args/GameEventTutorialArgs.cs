/*
 * Event payload for tutorial input, carrying an item tag, a tutorial element and the pointer event
 * data.
 */
using JALNERO.Core.Tactical.Tutorial;
using UnityEngine.EventSystems;

namespace JALNERO.Core.Events.Args
{
    public class GameEventTutorialArgs : System.EventArgs
    {
        public string tutorialItemTag { get; set; }
        public TutorialElement tutorialElement { get; set; }
        public PointerEventData pointerEventData { get; set; }
    }
}
