/*
 * Lists a ship's modules as one row per module type, appending " xN" when a type occurs N times.
 * Each init overload clears the previous rows, tallies modules by ModuleData, and passes the tally
 * to buildList, which clones the hidden template into AttributeListItem rows and records them for
 * the next clear. A ship source counts modules attached to the stock, while a loadout source
 * counts the modules listed in its preset.
 */
using System.Collections.Generic;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.GameState.Stock;
using UnityEngine;

namespace JALNERO.UI.Tactical.ShipList.Ship
{
    public class ModuleList : MonoBehaviour
    {
        public GameObject template;

        public List<GameObject> listedObjects;

        /// <summary>
        /// Snapshot of attached modules from the last ShipStock init; the LoadoutData overload
        /// leaves it unchanged.
        /// </summary>
        private List<ModuleStock> ms;

        private Dictionary<ModuleData, int> moduleTypeCount;

        private void OnEnable()
        {
            template.gameObject.SetActive(false);
        }

        public void init(ShipStock shipStock)
        {
            clearList();

            // Only the dictionary's values are used; its keys play no part in the tally.
            ms = shipStock.getAllAttached<ModuleStock>().Values.ToList();

            // Create a dictionary to prevent showing the same type of module multiple times
            moduleTypeCount = new Dictionary<ModuleData, int>();

            for (int i = 0; i < ms.Count; i++)
            {
                if (!moduleTypeCount.ContainsKey(ms[i].getGameData<ModuleData>()))
                {
                    moduleTypeCount.Add(ms[i].getGameData<ModuleData>(), 1);
                }
                else
                {
                    moduleTypeCount[ms[i].getGameData<ModuleData>()]++;
                }
            }

            buildList(moduleTypeCount);
        }

        /// <summary>
        /// Unlike the fighter list, entries are not filtered here, so every preset module entry is
        /// counted via getModuleData().
        /// </summary>
        public void init(LoadoutData loadoutData)
        {
            clearList();

            // Create a dictionary to prevent showing the same type of module multiple times
            moduleTypeCount = new Dictionary<ModuleData, int>();

            for (int i = 0; i < loadoutData.shipPresetData.modules.Count; i++)
            {
                if (!moduleTypeCount.ContainsKey(loadoutData.shipPresetData.modules[i].getModuleData()))
                {
                    moduleTypeCount.Add(loadoutData.shipPresetData.modules[i].getModuleData(), 1);
                }
                else
                {
                    moduleTypeCount[loadoutData.shipPresetData.modules[i].getModuleData()]++;
                }
            }

            buildList(moduleTypeCount);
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
        /// Must follow clearList, since it only appends rows. With no modules the whole list object
        /// is deactivated, so a hull without modules shows no empty section.
        /// </summary>
        public void buildList(Dictionary<ModuleData, int> moduleTypeCount)
        {
            if (moduleTypeCount.Count > 0)
            {
                gameObject.SetActive(true);

                foreach (var pair in moduleTypeCount)
                {
                    // Create the ship list control structure.
                    AttributeListItem item = UIController.createFromTemplate(template, true, true).GetComponent<AttributeListItem>();

                    item.icon.sprite = pair.Key.icon;

                    // E.g. two identical modules give one row labelled with the localized name
                    // plus " x2"; a lone module gets no suffix.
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
