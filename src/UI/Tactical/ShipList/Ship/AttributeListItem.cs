/*
 * Holds the icon and text label that list rows fill in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class AttributeListItem : MonoBehaviour
    {
        public Image icon;

        public TextMeshProUGUI label;
    }
}
