/*
 * Sets up one selection group's section of the ship list. init stores the group, hands the ordered
 * ship data to the inner ShipList and hides the vertical label. It shows the title with the
 * group's index, except for index 0, which gets no title.
 */
using System.Collections.Generic;
using JALNERO.Core.Data.Ship;
using UnityEngine;
using TMPro;
using JALNERO.Core.Tactical;

namespace JALNERO.UI.Tactical.ShipList
{
    public class SelectionGroupUI : MonoBehaviour
    {
        public GameObject titleContainer;
        public TextMeshProUGUI label;
        public TextMeshProUGUI labelVert;
        public SelectionGroup selectionGroup;
        public void init(SelectionGroup newSelectionGroup, List<ShipData> orderedShipData)
        {
            selectionGroup = newSelectionGroup;

            shipList.init(orderedShipData);

            labelVert.gameObject.SetActive(false);
            if(selectionGroup.index==0)
            {
                titleContainer.gameObject.SetActive(false);
            }
            else
            {
                titleContainer.gameObject.SetActive(true);
                label.text = newSelectionGroup.index.ToString();
            }
        }

        public ShipList shipList;

        public ShipList GetShipList()
        {
            return shipList;
        }
    }
}
