/*
 * When this object is selected and carries a legacy InputField, moves its caret sibling to the
 * text component's local position, two units lower.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class FixInputFieldCaret : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        InputField input = gameObject.GetComponent<InputField>();
        if (input != null)
        {
            RectTransform textRectTransform = (RectTransform)input.textComponent.transform;
            // The caret is found by name among siblings, so renaming this object breaks the match
            // and nothing moves.
            RectTransform caret = (RectTransform) transform.parent.Find(gameObject.name + " Input Caret");
            Debug.Log(caret);
            if (caret != null && textRectTransform != null)
            {
                caret.localPosition = new Vector3(textRectTransform.localPosition.x, textRectTransform.localPosition.y - 2, textRectTransform.localPosition.z);
            }    
        }
        
    }
}
