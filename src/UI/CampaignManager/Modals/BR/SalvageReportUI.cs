/*
 * Presents the salvage from a battle report as a list of reward items, one per drop the report
 * logged. init first clears items from an earlier report through exit, then builds the list and
 * shows a note when nothing dropped. Each frame, Update checks the logged drops and swaps between
 * the reveal-all and close buttons, so the report can only be closed once every boxed drop is
 * opened. revealAll flips every listed item to its revealed side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALNERO;
using JALNERO.Core.Common;
using JALNERO.Core.Common.ItemDrops;
using JALNERO.UI;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Animation;

namespace JALNERO.UI.CampaignManager.Modals.BR
{
    public class SalvageReportUI : MonoBehaviour
    {
        public BattleReport battleReport;

        public TextPrinter systemName;
        public GameObject salvageItemListContainer;
        public GameObject salvageItemTemplate;
        public List<RewardItem> listItems;
        public GameObject autoBattleNote;
        public GameObject noSalvageNote;
        public GameObject revealAllButton;
        public GameObject closeButton;


        private void Start()
        {
            if (listItems == null)
            {
                listItems = new List<RewardItem>();
            }
            salvageItemTemplate.SetActive(false);
        }

        private void Update()
        {
            List<IDrop> list = battleReport.dropLogger.getList();
            // Set to true when any boxed drop is still unopened; drops that are not boxed are
            // ignored.
            bool allOpened = false;
            for (int i = 0; i < list.Count; i++)
            {
                IBoxedDrop boxedDrop = list[i] as IBoxedDrop;
                if (boxedDrop != null && !boxedDrop.isOpened())
                {
                    allOpened = true;
                }
            }
            if (allOpened)
            {
                revealAllButton.SetActive(true);
                closeButton.SetActive(false);
            }
            else
            {
                revealAllButton.SetActive(false);
                // The tutorial tag is set only on the frame the close button first appears, not on
                // every frame.
                if (!closeButton.activeSelf)
                {
                    closeButton.SetActive(true);
                    closeButton.GetComponent<TutorialElement>().SetTutorialTag("missionreport/close");
                }
                
            }
           
        }

        public void init(BattleReport battleReport)
        {
            // Destroys rows from any earlier report before building new ones, so repeated init
            // calls do not stack lists.
            exit();
            autoBattleNote.SetActive(false);
            noSalvageNote.SetActive(false);
            this.battleReport = battleReport;
            this.setUpList(salvageItemListContainer, battleReport.dropLogger.getList());
            if (battleReport.mission.location != null)
            {
                systemName.setText(battleReport.mission.location.name);
            }
        }

        public void setUpList(GameObject listContainer, List<IDrop> items)
        {

            for (int i = 0; i < items.Count; i++)
            {
                // Each row is a fresh copy of the hidden template. It is parented with
                // worldPositionStays false, so it takes the container's layout space.
                GameObject itemGo = UIController.createFromTemplate(salvageItemTemplate, true, true);
                itemGo.transform.SetParent(listContainer.transform, false);
                RewardItem ins = itemGo.GetComponent<RewardItem>();
                ins.init(items[i]);
                listItems.Add(ins);
            }
            // An empty drop list shows the auto-battle note for automatic battles and the
            // no-salvage note otherwise.
            if (items.Count == 0)
            {
                if (battleReport.autoBattle)
                {
                    autoBattleNote.SetActive(true);
                }
                else
                {
                    noSalvageNote.SetActive(true);
                }
            }
          

        }

        public void revealAll()
        {
            Debug.Log(listItems.Count);
            for (int i = 0; i < listItems.Count; i++)
            {
                listItems[i].showRevealedSide();
            }
        }

        public void exit()
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                Destroy(listItems[i].gameObject);
            }
            listItems.Clear();
        }

    }
}
