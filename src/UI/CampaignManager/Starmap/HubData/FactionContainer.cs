/*
 * Builds one faction's section of the hub data panel: a header named and coloured for the faction,
 * plus one FactionFleet row for each fleet, cloned from a hidden template. init sets the location
 * before anything else, because the header text and the player check both read the star map
 * through it. Fleet selection is held in the shared HubDataManager. This container reads its
 * selectedFleets to decide whether the combine button is shown and usable. CombineFleets merges
 * fleets and then has every affected row rebuild itself from its fleet.
 */
using JALNERO.Core.Data;
using JALNERO.UI.Animation;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Starmap;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Buttons;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using JALNERO.Core.Common;

namespace JALNERO.UI.CampaignManager.Starmap.HubData
{
    public class FactionContainer : MonoBehaviour
    {
        /// <summary>
        /// The faction this section shows. It is compared with the local player's faction to decide
        /// whether the combine controls appear.
        /// </summary>
        public Faction f;
        private StarSystem location;
        public GameObject factionFleetTemplate;
        public GameObject factionFleetContainer;
        public GameObject factionName;
        public Image factionColor;
        public Image factionSecondColor;
        public ConfigurableButton combineFleetsButton;
        public GameObject combineSelectTwoMsg;
        public HubDataManager hubDataManager;

        /// <summary>
        /// Counts rows made by either add method and is never reset, so each row's tutorial tag
        /// ends in a number unique within this container.
        /// </summary>
        private int fleetsAddedCount = 0;

        private TextPrinter factionNameText;

        // Start is called before the first frame update
        void Start()
        {
            factionFleetTemplate.SetActive(false);
        }

        public void init(Faction f, List<StarFleet> fleets, StarSystem location, List<StarFleet> fleetsToReselect)
        {
            // Must come first, since ConfigureForFaction and UpdateButtons both read
            // location.starMap.
            setLocation(location);
            ConfigureForFaction(f);

            for (int i = 0; i < fleets.Count; i++)
            {
                var newSlot = addFleet(fleets[i]);

                // Rows whose fleet is in fleetsToReselect are put back into the shared selection
                // through the manager.
                if (fleetsToReselect.Contains(newSlot.fleet))
                {
                    newSlot.hubDataManager.selectFleet(newSlot, true);
                }
            }

            // Runs after reselection so the button reflects the restored selection count.
            UpdateButtons();
        }

        public void UpdateButtons()
        {
            if(this.f == this.location.starMap.state.factionStates.localPlayerFaction)
            {
                combineFleetsButton.gameObject.SetActive(true);

                // Combining needs at least two selected fleets. With zero or one, the button stays
                // visible but disabled and the hint asking for two is shown.
                if(this.hubDataManager.selectedFleets.Count > 1)
                {
                    combineFleetsButton.button.interactable = true;
                    combineSelectTwoMsg.SetActive(false);
                }
                else
                {
                    combineFleetsButton.button.interactable = false;
                    combineSelectTwoMsg.SetActive(true);
                }
            }
            else
            {
                combineFleetsButton.gameObject.SetActive(false);
            }
        }

        public void CombineFleets()
        {
            FactionFleet[] fleets;

            // First combine all the selected ships
            if(this.hubDataManager.selectedFleets.Count > 1)
            {
                fleets = this.hubDataManager.selectedFleets.Values.ToArray();
            }
            // But if there's only one fleet selected, combine all the ships
            else{
                fleets = this.factionFleetContainer.GetComponentsInChildren<FactionFleet>(false).Where(x => x.fleet != null).ToArray();
            }

            // Index 0 is the target and is skipped. For rows A, B and C, the ships of B and then C
            // are added to A, each passed as a fresh copy of the source's ship list.
            for(int i = 0; i < fleets.Length; i++)
            {
                if(i > 0)
                {
                    fleets[0].fleet.Add(new List<JALNERO.Core.GameState.Stock.ShipStock>(fleets[i].fleet.ships));
                }
            }

            // Every row, the target included, is rebuilt from its fleet. A row whose fleet ends up
            // with no ships destroys itself inside init.
            for(int i = 0; i < fleets.Length; i++)
            {
                fleets[i].init();
            }

            this.combineFleetsButton.gameObject.SetActive(false);
        }

        public void setLocation(StarSystem location)
        {
            this.location = location;
        }
        public void ConfigureForFaction(Faction f)
        {
            this.f = f;

            this.factionNameText = factionName.GetComponent<TextPrinter>();

            // The name is looked up under the faction's translation key with "/name" appended, and
            // f.name is passed as the second argument.
            this.factionNameText.text = Localize.GetText( location.starMap.state.factionStates.factionDataCollection.getFactionDataTranslationKey(f.factionId.ToString()) + "/name", f.name);
            this.factionColor.color = f.mapColor;
            this.factionSecondColor.color = f.line1;
        }

        public FactionFleet addFleet(StarFleet fleet)
        {
            GameObject newFleetObject = Instantiate(factionFleetTemplate);
            newFleetObject.transform.SetParent(factionFleetContainer.transform, false);
            FactionFleet newSlot = newFleetObject.GetComponent<FactionFleet>();
            newSlot.init(fleet);

            // Pre-increment numbers the rows from 1. For example, the third row in a section whose
            // faction id prints as 2 gets "hubdata/fleetCheckbox/2/3".
            newSlot.checkBox.AddComponent<TutorialElement>().SetTutorialTag($"hubdata/fleetCheckbox/{fleet.GetFaction().factionId.ToString()}/{++fleetsAddedCount}");
            newFleetObject.SetActive(true);

            // Inactive children are included, so parts that are hidden at this moment still take
            // the faction colour.
            foreach (ImageColourSetter imageSetter in newFleetObject.GetComponentsInChildren<ImageColourSetter>(true))
            {
                imageSetter.setColour(fleet.GetFaction().mapColor);
            }

            return newSlot;
        }

        /// <summary>
        /// Works like addFleet, but for a preview of preset ships with no StarFleet behind it. The
        /// faction and location are passed in because there is no fleet to take them from.
        /// </summary>
        public FactionFleet addFakeFleet(List<ItemGroupData> ships, Faction f, StarSystem location)
        {
            GameObject newFleetObject = Instantiate(factionFleetTemplate);
            newFleetObject.transform.SetParent(factionFleetContainer.transform, false);
            FactionFleet newSlot = newFleetObject.GetComponent<FactionFleet>();
            newSlot.init(ships, f, location);

            newSlot.checkBox.AddComponent<TutorialElement>().SetTutorialTag($"hubdata/fleetCheckbox/{f.factionId.ToString()}/{++fleetsAddedCount}");
            newFleetObject.SetActive(true);

            foreach (ImageColourSetter imageSetter in newFleetObject.GetComponentsInChildren<ImageColourSetter>(true))
            {
                imageSetter.setColour(f.mapColor);
            }

            return newSlot;
        }
    }
}
