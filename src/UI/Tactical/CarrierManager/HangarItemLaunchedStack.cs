/*
 * Groups launched squadrons of one fighter type into a single button showing how many there are.
 * Each frame, Update drops entries that are null or have no members left. updateHighlightState
 * shows a full, partial or empty highlight by counting leaders whose ops are in
 * ShipSelection.selectedShipOps. A click selects all leaders at once.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.UI.Interfaces;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.Core.GBInput;

namespace JALNERO.UI.Tactical.CarrierManager
{
    public class HangarItemLaunchedStack : MonoBehaviour, ISelectable
    {
        /// <summary>
        /// init replaces this with the caller's list, so Update's pruning removes entries from that
        /// shared list.
        /// </summary>
        public List<Squadron> squadron = new List<Squadron>();
        public TextMeshProUGUI squadronCount;
        public int lastWrittenCount;
        /// <summary>
        /// Reused buffer that collects entries first, so the list is not modified while it is being
        /// iterated.
        /// </summary>
        List<Squadron> toRemove = new List<Squadron>();
        public CarrierManagerController carrierManagerController;
        public Image selectedImage;
        public Image selectedPartialImage;
        public Image fighterImage;
        ShipData fighterType;
        public TutorialElement tutorialElement;

        public void init(List<Squadron> squadron)
        {
            this.squadron = squadron;
            // The type and sprite come from the first squadron's leader.
            if (squadron.Count > 0)
            {
                fighterType = squadron[0].leader.getGameData<ShipData>();
                fighterImage.sprite = fighterType.renderedSprite;
            }
            tutorialElement.SetTutorialTag("carrier/squadronStackButton/" + fighterType.getPrefabName());
            // The count text is only written here; later pruning in Update does not change it.
            squadronCount.text = squadron.Count.ToString();

        }

        public ShipData getFighterType()
        {
            return fighterType;
        }

        public void setFighterType(ShipData shipData)
        {
            fighterType = shipData;
        }

        private void Update()
        {
            toRemove.Clear();
            for (int i = 0; i < squadron.Count; i++)
            {
                if (squadron[i] == null || squadron[i].members.Count == 0)
                {
                    toRemove.Add(squadron[i]);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                squadron.Remove(toRemove[i]);
            }
        }

        public void updateHighlightState()
        {
            int selectedCount = 0;
            for (int i = 0; i < squadron.Count; i++)
            {
                // Leaders without ops count as unselected.
                if (squadron[i].leader.ops != null)
                {
                    if (ShipSelection.selectedShipOps.Contains(squadron[i].leader.ops) == true)
                    {
                        selectedCount++;
                    }
                }
            }

            // With 3 squadrons: 3 selected gives the full highlight, 1 gives the partial one, 0
            // gives none. An empty list counts as fully selected, since 0 equals 0.
            if (selectedCount == squadron.Count)
            {
                selectedPartialImage.gameObject.SetActive(false);
                selectedImage.gameObject.SetActive(true);
                return;
            }
            else if (selectedCount > 0)
            {
                selectedPartialImage.gameObject.SetActive(true);
                selectedImage.gameObject.SetActive(false);
                return;
            }
            else
            {
                selectedPartialImage.gameObject.SetActive(false);
                selectedImage.gameObject.SetActive(false);
                return;
            }
        }

        public void squadronSelectButtonHandler()
        {
            List<GameObject> selectionGO = new List<GameObject>();
            for (int i = 0; i < squadron.Count; i++)
            {
                selectionGO.Add(squadron[i].leader.createdGameObject);
            }
            // The "SelectAdd" input state is passed along, as with single squadrons.
            ShipSelection.selected(selectionGO, GBInputManager.get("SelectAdd"));
        }

    }
}
