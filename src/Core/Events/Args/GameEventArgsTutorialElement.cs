/*
 * Event payload naming a tutorial element, with a boolean setting, a pointer input button and a
 * trigger reference string.
 */
using UnityEngine.EventSystems;

namespace JALNERO.Core.Events.Args
{
    public class GameEventArgsTutorialElement : System.EventArgs
    {
        public string elementName { get; set; }
        public bool setting { get; set; }
        public PointerEventData.InputButton mouseButton { get; set; }
        public string triggerRef { get; set; }
    }
}
