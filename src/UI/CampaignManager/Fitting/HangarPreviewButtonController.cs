/*
 * Shows a compact summary of a carrier's hangar, with one icon per fighter type and its count.
 * init records the carrier and builds the list. After that, each HangarFitting event about that
 * same carrier rebuilds the list, so edits made in the slot rows appear here.
 */
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.Supervisor;
using JALNERO.UI.CampaignManager.Fitting;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Events.Args;


namespace JALNERO.UI.CampaignManager.Fitting
{
    public class HangarPreviewButtonController : MonoBehaviour
    {
        public HangarPreviewButtonItem hangarPreviewItemTemplate;
        public GameObject noFightersLabel;
        private ShipStock forCarrier;

        public List<HangarPreviewButtonItem> listedHangarItems = new List<HangarPreviewButtonItem>();

        void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so a destroyed preview stops receiving
            // events.
            Service<SupervisorService>.GetInstance().events.HangarFitting += updateFromHangarFitting;
        }

        private void OnDestroy()
        {
             Service<SupervisorService>.GetInstance().events.HangarFitting -= updateFromHangarFitting;
        }

        private void updateFromHangarFitting(object sender, GameEventArgs e)
        {
            // The check compares references, so only events about this exact ShipStock instance
            // rebuild the list.
            if ((object)e.ss == (object)forCarrier)
            {
                setupList(forCarrier);
            }
        }

        public void init(ShipStock shipStock)
        {
            forCarrier = shipStock;
            setupList(forCarrier);
        }

        private void setupList(ShipStock shipStock)
        { 

            //Disable the template
            hangarPreviewItemTemplate.gameObject.SetActive(false);

            //get the current display list
            List<HangarPreviewButtonItem> items = new List<HangarPreviewButtonItem>(listedHangarItems);

            //Clear out each item in the list.
            for (int i = 0; i < items.Count; i++)
            {
                Destroy(items[i].gameObject);
            }

            //Clear the display list
            listedHangarItems.Clear();

            //Get the current data ship being worked with.

            Dictionary<ShipData, int> itemsCounted = new Dictionary<ShipData, int>();

            // Empty slots are skipped and equal fighter types are counted together. For example,
            // slots [A, A, empty, B] give A with 2 and B with 1, which produces two icons.
            for (int i = 0; i < shipStock.getGameData<ShipData>().hangerCapacity; i++)
            {
                ShipData fighterData = null;
                
                fighterData = shipStock.hangarAssignment.getSlot(i);
                
                if (fighterData != null)
                {
                    if (itemsCounted.ContainsKey(fighterData))
                    {
                        itemsCounted[fighterData] += 1;
                    }
                    else
                    {
                        itemsCounted.Add(fighterData, 1);
                    }
                }
            }

            foreach (KeyValuePair<ShipData, int> kvp in itemsCounted)
            {    
                HangarPreviewButtonItem hic = UIController.createFromTemplate<HangarPreviewButtonItem>(hangarPreviewItemTemplate.gameObject);
                hic.init(kvp.Key, kvp.Value);
                listedHangarItems.Add(hic);
            }

            // The label shows when no slot has a fighter, including when the capacity is zero.
            noFightersLabel.SetActive(listedHangarItems.Count == 0);
        }

    }
}
