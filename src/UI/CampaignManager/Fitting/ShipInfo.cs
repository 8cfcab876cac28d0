/*
 * Fills a ship details panel from either a ShipStock or a ShipPresetData, writing the stat list,
 * name, icon, the strong, weapon, module, icon and fighter lists, and a rank badge. Both
 * populateShipData overloads read the current match state through the SupervisorService to reach
 * the loadout manager. Some elements (stat list, name, icon, fighter list, rank container) are
 * null-checked, so one component can serve panels that leave them out. The stock overload patches
 * the hull stat and prepends a DPS stat from the ship's live systems, while the preset overload
 * first creates a loadout from the preset and uses plain data stats.
 */
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database;
using JALNERO.Core.Database.Localization;
using JALNERO.UI.Common.BarStats;
using JALNERO.UI.Tactical.ShipList;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.Localization;
using JALNERO.Core.GameState.Stock;
using JALNERO.Core.GameState;
using JALNERO.Core.Data;
using JALNERO.Core;
using JALNERO.Core.Supervisor;

namespace JALNERO.UI.CampaignManager.Fitting
{
    public class ShipInfo : MonoBehaviour
    {
        //various visual elements
        [Header("Options")]
        public bool showStrongList = true;
        /// <summary>
        /// Only the stock overload reads this; with it on, rankIcon, rankName and rankContainer
        /// must all be assigned.
        /// </summary>
        public bool showRank = false;

        [Header("Elements")]
        public StatListController statListController;
        public JALNERO.UI.Tactical.ShipList.Ship.StrongList strongList;
        public JALNERO.UI.Tactical.ShipList.Ship.WeaponList weaponList;
        public JALNERO.UI.Tactical.ShipList.Ship.ModuleList moduleList;
        public JALNERO.UI.Tactical.ShipList.Ship.FighterList fighterList;
        public JALNERO.UI.Tactical.ShipList.Ship.IconList iconList;
        public TextMeshProUGUI shipName;
        public Image shipIcon;
        public GameObject rankContainer;
        public Image rankIcon;
        public TextMeshProUGUI rankName;
        public LocalizedStringTable statStringTable;

        /// <summary>
        /// Populate the ship info panel data, controlling whether to make visible or hide everything as needed
        /// </summary>
        public void populateShipData(ShipStock shipStock)
        {
            State gs = Service<SupervisorService>.GetInstance().match.state;
            ShipData shipData = shipStock.getGameData<ShipData>();

            //stats
            if (statListController != null)
            {
                // parseObject gives the base stats from the data file; entries are patched in
                // place below before being handed back to init.
                List<StatData> statDatas = statListController.parseObject(shipData);
                for (int s = 0; s < statDatas.Count; s++)
                {
                    //for hull stat, we want to display max hull instead
                    if (statDatas[s].fieldName == "hull")
                    {
                        // The buff is a multiplier: 1.25 gives change 0.25 and text "+25%", while
                        // 0.9 gives change -0.1 and "-10%", with the minus sign coming from the
                        // number itself; the shown value becomes the systems' max hull rather than
                        // the data file's hull.
                        float hullMixBuff = shipStock.GetSystems().getMaxHullBuff();
                        statDatas[s].change = hullMixBuff - 1.0f;
                        statDatas[s].stringChange = (hullMixBuff >= 1.0f ? "+" : "") + String.Format("{0:0.##}", (decimal)(((decimal)hullMixBuff - 1.0M) * 100.0M)) + "%";
                        statDatas[s].value = shipStock.GetSystems().getMaxHull();
                        statDatas[s].stringValue = shipStock.GetSystems().getMaxHull().ToString();
                    }
                }
                // Rounded to one decimal, so 12.345 is shown as 12.3; the damage buff is turned
                // into change and percent text the same way as the hull buff.
                float DPS = (float)Math.Round(shipStock.GetDps(), 1);
                float DPSmodifier = shipStock.GetSystems().getDamageBuff();
                //dps doesn't come from the data file, inject it manually
                statDatas.Insert(0, new StatData() {
                    icon = Service<IconService>.GetInstance().getStatIcon("damage"),
                    name = Localize.GetTranslatedText("damagePerSecond", statStringTable, "Damage per second"),
                    stringValue = DPS.ToString(),
                    value = DPS,
                    change = DPSmodifier - 1.0f,
                    stringChange = (DPSmodifier >= 1.0f ? "+" : "") + String.Format("{0:0.##}", (decimal)(((decimal)DPSmodifier - 1.0M) * 100.0M)) + "%",
                    statType = StatData.StatType.Item
                    });

                // The hull entry is already patched and DPS sits at index 0, so DPS is listed
                // first.
                statListController.init(statDatas);
            }
            
            //name
            if (shipName != null)
            {
                // A ship with loadout data takes its name from the loadout manager; otherwise the
                // data file's display name is used.
                if (shipStock.loadoutData != null)
                {
                    shipName.text = gs.loadoutManager.GetName(shipStock.loadoutData, shipData);
                }
                else
                {
                    shipName.text = shipData.getDisplayName();
                }
            }
            //icon
            if (shipIcon != null)
            {
                shipIcon.sprite = shipData.sprite;
            }

            if (showStrongList)
            {
                // strongList is not null-checked, so it must be assigned even when hidden.
                strongList.init(shipStock);
            }
            else
            {
                strongList.gameObject.SetActive(false);
            }

            weaponList.init(shipStock);
            moduleList.init(shipStock);
            iconList.init(shipStock);
            if (fighterList != null)
            {
                fighterList.init(shipStock);
            }

            if (showRank)
            {
                // The rank comes from the ship's accumulated XP.
                VeterancyData data = VeterancyData.getRankFromXp(shipStock.GetXp());

                // Rank index 0 counts as having no rank, so the container is hidden rather than
                // showing an empty badge.
                if (data.rankIndex > 0)
                {
                    rankIcon.sprite = Service<IconService>.GetInstance().getRankIcon(data.rankIndex);
                    rankName.text = Localize.GetText(data.getTranslationKey("displayName"), data.displayName);
                    rankContainer.SetActive(true);
                }
                else
                {
                    rankContainer.SetActive(false);
                }
            } else if (rankContainer != null)
            {
                // With showRank off, the container is hidden only if it was assigned.
                rankContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Populate the ship info panel data with data from preset data
        /// </summary>
        public void populateShipData(ShipPresetData shipPresetData)
        {
            State gs = Service<SupervisorService>.GetInstance().match.state;
            // The ship data is looked up by the preset's shipPrefabName.
            ShipData shipData = GameDataGlobal.find<ShipData>(shipPresetData.shipPrefabName);
            
            //stats
            if (statListController != null)
            {
                // Stats come straight from ship data with the "default" argument, so there is no
                // hull or DPS adjustment here.
                statListController.init(shipData, new String[] { "default" });
            }
            
            //name
            if (shipName != null)
            {
                shipName.text = shipData.getDisplayName();
            }
            //icon
            if (shipIcon != null)
            {
                shipIcon.sprite = shipData.sprite;
            }

            //init with world-less loadoutdata
            LoadoutData loadoutData = gs.loadoutManager.Create(shipPresetData);
            // Every list is filled from the loadout created from the preset, not from a ship
            // instance.
            strongList.init(loadoutData);
            weaponList.init(loadoutData);
            moduleList.init(loadoutData);
            iconList.init(loadoutData);
            if (fighterList != null)
            {
                fighterList.init(loadoutData);
            }

            if (rankContainer != null)
            {
                rankContainer.SetActive(false);
            }
        }
    }
}
