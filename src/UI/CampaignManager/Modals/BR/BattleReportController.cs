/*
 * Builds the three-page post-battle modal from one BattleReport. BattleReportController
 * initialises a mission page, a battle page and a salvage page, then shows exactly one of them.
 * BattleReportUI groups ships by ship data into rows: the local player's lost, surviving and
 * scrapped ships go on the left, and the enemy's lost and surviving ships go on the right, with
 * captured ships counted separately. MissionReportUI lists the reward drops returned by the
 * mission's postMissionResolve. Both pages take the Match from SupervisorService when none is
 * assigned, and they destroy and recreate their row objects on every init.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Animation;
using JALNERO.UI.CampaignManager.Modals;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common;
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Tactical.Tutorial;

namespace JALNERO.UI.CampaignManager.Modals.BR
{

    /// <summary>
    /// Switches between the three report pages; each show method activates one page and deactivates
    /// the other two.
    /// </summary>
    public class BattleReportController : MonoBehaviour
    {
        public MissionReportUI missionReport;
        public BattleReportUI battleReport;
        public SalvageReportUI salvageReport;

        /// <summary>
        /// Every page is initialised before one is chosen, so the back and next buttons can switch
        /// pages without further setup.
        /// </summary>
        public void init(BattleReport br)
        {
            if(br.mission != null)
            {
                br.mission.postMissionResolve();
            }

            missionReport.init(br);
            battleReport.init(br);
            salvageReport.init(br);

            // The mission page opens first only for a manual battle whose mission data enables it.
            // Auto battles, and missions with showMissionReport off, open straight on the battle
            // page.
            if (! br.autoBattle && br.mission.missionData.showMissionReport)
            {
                showMissionReport();
            }
            else
            {
                showBattleReport();
            }
        }

        public void showMissionReport()
        {
            missionReport.gameObject.SetActive(true);
            battleReport.gameObject.SetActive(false);
            salvageReport.gameObject.SetActive(false);
        }

        public void showBattleReport()
        {
            missionReport.gameObject.SetActive(false);
            battleReport.gameObject.SetActive(true);
            salvageReport.gameObject.SetActive(false);
        }

        public void showSalvageReport()
        {
            missionReport.gameObject.SetActive(false);
            battleReport.gameObject.SetActive(false);
            salvageReport.gameObject.SetActive(true);
        }
    }

}

namespace JALNERO.UI.CampaignManager.Modals.BR
{

    /// <summary>
    /// One row in a ship list, showing a ship type, how many ships of that type the row stands for,
    /// and whether they were captured.
    /// </summary>
    public class BattleReportShipItem : MonoBehaviour
    {
        public TextMeshProUGUI amountDestroyedLabel;

        public Image backgroundImageDestroyed;

        public GameObject capturedFlag;

        public Image shipImage;

        /// <summary>
        /// The count is shown as, for example, "x3". Destroyed ships get a red tint on the sprite,
        /// and white leaves the sprite's own colours unchanged.
        /// </summary>
        public void init(ShipData sd, int count, bool destroyed, bool captured)
        {
            amountDestroyedLabel.text = "x" + count.ToString();
            shipImage.sprite = sd.renderedSprite;
            if(destroyed)
            {
                shipImage.color = Color.red;
            } else
            {
                shipImage.color = Color.white;
            }
            capturedFlag.SetActive(captured);
        }
    }

}

namespace JALNERO.UI.CampaignManager.Modals.BR
{
    /// <summary>
    /// Battle page of the report. It fills five lists of grouped ship rows, the system name, and
    /// the visibility of the back, next and close buttons.
    /// </summary>
    public class BattleReportUI : MonoBehaviour
    {
        public BattleReport battleReport;

        public TextPrinter systemName;

        public GameObject leftDestroyedShipListContainer;

        public GameObject rightDestroyedShipListContainer;

        public GameObject leftDestroyedNoneLabel;

        public GameObject rightDestroyedNoneLabel;

        public GameObject leftSurvivingShipListContainer;

        public GameObject rightSurvivingShipListContainer;

        public GameObject leftSurvivingNoneLabel;

        public GameObject rightSurvivingNoneLabel;

        public GameObject leftScrappedShipListBox;

        public GameObject leftScrappedShipListContainer;

        public GameObject leftScrappedNoneLabel;

        public Image leftShipListTitleBG;

        public Image rightShipListTitleBG;

        public GameObject shipListItemTemplate;

        public GameObject backButton;

        public GameObject nextButton;

        public GameObject closeButton;

        /// <summary>
        /// Every row instantiated by setUpList is kept here, so init and exit can destroy them
        /// before the lists are rebuilt.
        /// </summary>
        public List<BattleReportShipItem> listItems;

        public Match match;

        /// <summary>
        /// The template is hidden so that only its clones appear in the lists.
        /// </summary>
        void Awake()
        {
            if(this.match == null)
            {
                this.match = Service<SupervisorService>.GetInstance().match;
            }
            if (this.listItems == null)
            {
                this.listItems = new List<BattleReportShipItem>();
            }
            shipListItemTemplate.SetActive(false);
        }

        /// <summary>
        /// Rows from an earlier report are destroyed first, so calling init again does not leave
        /// stale rows behind.
        /// </summary>
        public void init(BattleReport battleReport)
        {
            if (this.match == null)
            {
                this.match = Service<SupervisorService>.GetInstance().match;
            }
            for (var i = 0; i < listItems.Count; i++)
            {
                UnityEngine.Object.Destroy(listItems[i].gameObject);
            }
            listItems.Clear();
            exit();
            this.battleReport = battleReport;
            // The left column is the local player's faction. Its destroyed, surviving and scrapped
            // lists all receive that faction's captured ships, so any of them can be flagged as
            // captured.
            setUpList(leftDestroyedShipListContainer, battleReport.lostShips[match.state.factionStates.localPlayerFaction], battleReport.getCapturedShipsFor(match.state.factionStates.localPlayerFaction), true);
            setUpList(leftSurvivingShipListContainer, battleReport.survivingShips[match.state.factionStates.localPlayerFaction], battleReport.getCapturedShipsFor(match.state.factionStates.localPlayerFaction), false);
            // The enemy lists receive an empty captured list, so none of their rows is flagged as
            // captured.
            setUpList(rightDestroyedShipListContainer, battleReport.lostEnemyShips, new List<ShipStock>(), true);
            setUpList(rightSurvivingShipListContainer, battleReport.survivingEnemyShips, new List<ShipStock>(), false);
            setUpList(leftScrappedShipListContainer, battleReport.scrappedShips[match.state.factionStates.localPlayerFaction], battleReport.getCapturedShipsFor(match.state.factionStates.localPlayerFaction), true);
            // The system name is only set when the mission has a location; otherwise the label
            // keeps its previous text.
            if(battleReport.mission.location != null)
            {
                var systemNameLocalizationKey = battleReport.mission.missionData.getCampaignPackage().starmapData.getStarmapDataTranslationKey(battleReport.mission.location.refName) + "/displayName";
                systemName.setText(Localize.GetText(systemNameLocalizationKey, battleReport.mission.location.name));
            }
            
            // The condition is the negation of the one the controller uses to open the mission
            // page, so the back button appears only when there is a mission page to return to.
            if(battleReport.autoBattle || ! battleReport.mission.missionData.showMissionReport)
            {
                backButton.SetActive(false);
            }
            else
            {
                backButton.SetActive(true);
            }
            // With no scrapped ships, the whole scrapped box is hidden instead of showing an empty
            // list.
            if (battleReport.scrappedShips[match.state.factionStates.localPlayerFaction].Count == 0)
            {
                this.leftScrappedShipListBox.SetActive(false);
                this.leftScrappedNoneLabel.SetActive(true);
            }
            else
            {
                this.leftScrappedShipListBox.SetActive(true);
                this.leftScrappedNoneLabel.SetActive(false);
            }
            this.leftDestroyedNoneLabel.SetActive(battleReport.lostShips[match.state.factionStates.localPlayerFaction].Count == 0);
            this.leftSurvivingNoneLabel.SetActive(battleReport.survivingShips[match.state.factionStates.localPlayerFaction].Count == 0);
            this.rightDestroyedNoneLabel.SetActive(battleReport.lostEnemyShips.Count == 0);
            this.rightSurvivingNoneLabel.SetActive(battleReport.survivingEnemyShips.Count == 0);

            // When the campaign drops no hulls, modules, resources or turrets, the salvage page is
            // skipped. Next is hidden and close takes its place, with a tutorial tag attached.
            var campaignData = match.state.campaignPackage.campaignData;
            if (!campaignData.lootDropHulls && !campaignData.lootDropModules && !campaignData.lootDropResources && !campaignData.lootDropTurrets)
            {
                nextButton.SetActive(false);
                closeButton.SetActive(true);
                closeButton.GetComponent<TutorialElement>().SetTutorialTag("missionreport/close");
            } else
            {
                nextButton.SetActive(true);
                closeButton.SetActive(false);
            }
        }

        /// <summary>
        /// Counts the ships per ShipData, keeping ships found in capturedShips in a separate tally.
        /// It then appends the normal rows first and the captured rows after them. For example,
        /// ships [A, A, B] with the second A captured give the rows A x1, B x1, and then A x1
        /// flagged as captured. The destroyed flag applies to both kinds of row.
        /// </summary>
        public void setUpList(GameObject listContainer, List<ShipStock> ships, List<ShipStock> capturedShips, bool destroyed)
        {
            Dictionary<ShipData, int> survivingShips = new Dictionary<ShipData, int>();
            Dictionary<ShipData, int> capturedShipsDic = new Dictionary<ShipData, int>();
            ShipData shipData;
            for (var i = 0; i < ships.Count; i++)
            {
                shipData = ships[i].getGameData<ShipData>();
                if (!capturedShips.Contains(ships[i]))
                {
                    if (!survivingShips.ContainsKey(shipData))
                    {
                        survivingShips.Add(shipData, 1);
                    }
                    else
                    {
                        survivingShips[shipData]++;
                    }
                } else
                {
                    if (!capturedShipsDic.ContainsKey(shipData))
                    {
                        capturedShipsDic.Add(shipData, 1);
                    }
                    else
                    {
                        capturedShipsDic[shipData]++;
                    }
                }
            }
            
            foreach (KeyValuePair<ShipData, int> data in survivingShips)
            {
                BattleReportShipItem newListItem = UIController.createFromTemplate<BattleReportShipItem>(shipListItemTemplate);
                newListItem.transform.SetParent(listContainer.transform, false);
                newListItem.init(data.Key, data.Value, destroyed, false);
                listItems.Add(newListItem);
            }
            foreach (KeyValuePair<ShipData, int> data in capturedShipsDic)
            {
                BattleReportShipItem newListItem = UIController.createFromTemplate<BattleReportShipItem>(shipListItemTemplate);
                newListItem.transform.SetParent(listContainer.transform, false);
                newListItem.init(data.Key, data.Value, destroyed, true);
                listItems.Add(newListItem);
            }
        }

        /// <summary>
        /// Destroys every row this page created and empties the list. Unity performs the
        /// destruction at the end of the frame.
        /// </summary>
        public void exit()
        {
            for(var i = 0; i < listItems.Count; i++)
            {
                UnityEngine.Object.Destroy(listItems[i].gameObject);
            }
            listItems.Clear();
        }
    }

}

namespace JALNERO.UI.CampaignManager.Modals.BR
{
    /// <summary>
    /// Mission page of the report: localized headline and description, system name, and one row per
    /// reward drop.
    /// </summary>
    public class MissionReportUI : MonoBehaviour
    {
        public BattleReport battleReport;

        // LEFT

        public TextPrinter systemName;

        public TextPrinter missionCompleteHeadline;

        public TextPrinter missionCompleteDescription;

        public GameObject rewardItemTemplate;

        public GameObject rewardListContainer;

        public GameObject noRewardsNote;

        public List<RewardItem> listItems;

        public Match match;

        /// <summary>
        /// Unlike the battle page, this always replaces listItems with a new list.
        /// </summary>
        void Awake()
        {
            if (this.match == null)
            {
                this.match = Service<SupervisorService>.GetInstance().match;
            }
            this.listItems = new List<RewardItem>();
            rewardItemTemplate.SetActive(false);
        }

        /// <summary>
        /// The headline and description keys come from the mission data. The mission data's own
        /// texts are passed as the second argument to Localize.GetText.
        /// </summary>
        public void init(BattleReport battleReport)
        {
            if (this.match == null)
            {
                this.match = Service<SupervisorService>.GetInstance().match;
            }
            exit();
            this.battleReport = battleReport;
            missionCompleteHeadline.text = Localize.GetText(battleReport.mission.missionData.getTranslationKey("missionCompleteTextHeadline"), battleReport.mission.missionData.missionCompleteTextHeadline);
            missionCompleteDescription.text = Localize.GetText(battleReport.mission.missionData.getTranslationKey("missionCompleteTextDescription"), battleReport.mission.missionData.missionCompleteTextDescription);
            if (battleReport.mission.location != null)
            {
                var systemNameLocalizationKey = battleReport.mission.missionData.getCampaignPackage().starmapData.getStarmapDataTranslationKey(battleReport.mission.location.refName) + "/displayName";
                systemName.setText(Localize.GetText(systemNameLocalizationKey, battleReport.mission.location.name));
            }
            
            // The rewards listed are whatever postMissionResolve returns at this call.
            setUpList(battleReport.mission.postMissionResolve());
           
        }

        /// <summary>
        /// Adds one row per drop, without grouping, so duplicate drops appear as separate rows. The
        /// no-rewards note shows only for an empty list.
        /// </summary>
        public void setUpList(List<UnboxedDrop> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var newListItemGO = UIController.createFromTemplate(rewardItemTemplate);
                newListItemGO.transform.SetParent(rewardListContainer.transform, false);
                var newListItem = newListItemGO.GetComponent<RewardItem>();
                newListItem.init(items[i]);
                listItems.Add(newListItem);
            }

            noRewardsNote.SetActive(items.Count == 0);
        }

        /// <summary>
        /// Destroys every reward row created by setUpList and empties the list.
        /// </summary>
        public void exit()
        {
            for (var i = 0; i < listItems.Count; i++)
            {
                UnityEngine.Object.Destroy(listItems[i].gameObject);
            }
            listItems.Clear();
        }
    }

}
