using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALNERO.UI.Widgets.Dropdown
{
    /// <summary>
    /// One entry of a drop-down list. Clicking it writes its label into the drop-down's label,
    /// closes the list and hands its data to the delegate given in init.
    /// </summary>
    public class MenuItem : MonoBehaviour, IPointerClickHandler
    {
        public delegate void DataDelegate(object data);

        public Text label;
        public object data;
        /// <summary>
        /// The label of the drop-down this item belongs to (shared by all its items).
        /// </summary>
        public Text dropDownLabel;
        /// <summary>
        /// Optional: the list to close after a choice.
        /// </summary>
        public GameObject dropDownList;

        private DataDelegate dataDelegate;

        public void init(DataDelegate dataDelegate)
        {
            this.dataDelegate = dataDelegate;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            select();
        }

        public void select()
        {
            if (dropDownLabel != null && label != null)
            {
                dropDownLabel.text = label.text;
            }
            if (dropDownList != null)
            {
                dropDownList.SetActive(false);
            }
            if (dataDelegate != null)
            {
                dataDelegate(data);
            }
        }
    }
}
