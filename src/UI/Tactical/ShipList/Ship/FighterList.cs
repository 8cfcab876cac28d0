/*
 * Shows a ship's fighter complement as one row per fighter type, with a count suffix when a type
 * appears more than once. Either init overload tallies the fighter entries of a ship preset by
 * ShipData, then hands the tally to buildList, which clones the hidden template into
 * AttributeListItem rows. Rows made by earlier calls are tracked in listedObjects and destroyed by
 * clearList, which both overloads run first so the list never shows leftovers from a previous
 * ship.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Stock;
using UnityEngine;
using JALNERO.Core.Data;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class FighterList : MonoBehaviour
    {
        /// <summary>
        /// Row prototype; kept inactive so only its clones appear.
        /// </summary>
        public GameObject template;

        /// <summary>
        /// Rows built by buildList, kept so the next clearList can destroy them.
        /// </summary>
        public List<GameObject> listedObjects;

        private List<ShipPresetData.ShipPresetFighter> spd;

        private Dictionary<ShipData, int> fighterTypeCount;

        private void OnEnable()
        {
            // Hides the prototype every time the list is enabled, so only cloned rows are visible.
            template.gameObject.SetActive(false);
        }

        public void init(ShipStock shipStock)
        {
            clearList();

            // Works on the preset's fighter slots. Slots with an empty prefab name are skipped
            // below, so a preset whose slots are all empty yields an empty tally and hides the
            // list.
            spd = shipStock.getShipPreset().fighters.ToList();

            // Create a dictionary to prevent showing the same type of fighter multiple times
            fighterTypeCount = new Dictionary<ShipData, int>();

            for (int i = 0; i < spd.Count; i++)
            {
                if (spd[i].fighterPrefabName != "")
                {
                    var shipData = GameDataGlobal.find<ShipData>(spd[i].fighterPrefabName);

                    // Counts repeats per type: when find returns the same ShipData for each, three
                    // identical slots end up as one entry with value 3.
                    if (!fighterTypeCount.ContainsKey(shipData))
                    {
                        fighterTypeCount.Add(shipData, 1);
                    }
                    else
                    {
                        fighterTypeCount[shipData]++;
                    }
                }
            }

            buildList(fighterTypeCount);
        }

        /// <summary>
        /// Like the ShipStock overload, this version skips entries with an empty prefab
        /// name.
        /// </summary>
        public void init(LoadoutData loadoutData)
        {
            clearList();

            // Create a dictionary to prevent showing the same type of fighter multiple times
            fighterTypeCount = new Dictionary<ShipData, int>();

            for (int i = 0; i < loadoutData.shipPresetData.fighters.Count; i++)
            {
                if (loadoutData.shipPresetData.fighters[i].fighterPrefabName == "") continue;
                var shipData = GameDataGlobal.find<ShipData>(loadoutData.shipPresetData.fighters[i].fighterPrefabName);

                if (!fighterTypeCount.ContainsKey(shipData))
                {
                    fighterTypeCount.Add(shipData, 1);
                }
                else
                {
                    fighterTypeCount[shipData]++;
                }
            }

            buildList(fighterTypeCount);
        }

        public void clearList()
        {
            if (listedObjects == null)
            {
                listedObjects = new List<GameObject>();
            }

            for (int i = 0; i < listedObjects.Count; i++)
            {
                Destroy(listedObjects[i]);
            }

            listedObjects.Clear();
        }

        /// <summary>
        /// Does not remove earlier rows itself; callers must run clearList first, as both init
        /// overloads do, or rows accumulate. An empty tally deactivates this whole object instead
        /// of showing an empty list.
        /// </summary>
        public void buildList(Dictionary<ShipData, int> fighterTypeCount)
        {
            if (fighterTypeCount.Count > 0)
            {
                gameObject.SetActive(true);

                foreach (var pair in fighterTypeCount)
                {
                    // Create the ship list control structure.
                    AttributeListItem item = UIController.createFromTemplate(template, true, true).GetComponent<AttributeListItem>();

                    item.icon.sprite = pair.Key.sprite;

                    // A single fighter shows just the localized name; a count of 3 shows the name
                    // followed by " x3".
                    if (pair.Value == 1)
                    {
                        item.label.text =
                                Localize.GetText(
                                    pair.Key.getTranslationKey("displayName"),
                                    pair.Key.displayName);
                    }
                    else
                    {
                        item.label.text =
                                Localize.GetText(
                                    pair.Key.getTranslationKey("displayName"),
                                    pair.Key.displayName)
                                + " x" + pair.Value;
                    }

                    // Tracked so clearList can destroy it on the next init.
                    listedObjects.Add(item.gameObject);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
