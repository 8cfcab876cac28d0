/*
 * Builds a list of stat rows from any object by reflection and handles collapsing of tagged rows.
 * parseObject walks fields marked with StatInfoAttribute or StatUnpackAttribute and turns them
 * into StatData through createFromField; init or append then creates one row from a template per
 * entry. Header clicks arrive through the supervisor events, toggleAction queues each row whose
 * toggleTag matches, and Update flips their visibility one row per frame. listedStats holds the
 * created rows until the next init destroys them.
 */
using JALNERO.Core;
using JALNERO.Core.Attributes;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using JALNERO.Core.Data;
using JALNERO.Core.Data.Ship;

namespace JALNERO.UI.Common.BarStats
{
    public class StatListController : MonoBehaviour
    {
        /// <summary>
        /// Every row created since the last init, in creation order; init destroys these
        /// GameObjects.
        /// </summary>
        List<AbstractStatItem> listedStats = new List<AbstractStatItem>();
        public GameObject statSectionHeaderTemplate;
        public GameObject statSectionHeaderWithStatTemplate;
        public GameObject statItemTemplate;
        public GameObject statItemGraphTemplate;
        public GameObject statItemTextTemplate;
        public GameObject statHeaderTemplate;

        /// <summary>
        /// Rows waiting for their active state to be flipped; Update drains them at one row per
        /// frame.
        /// </summary>
        List<AbstractStatItem> itemsNeedingToggle = new List<AbstractStatItem>();

        /// <summary>
        /// If left unset in the inspector, getTranslatedText assigns the "Stats" table here on
        /// first use.
        /// </summary>
        public LocalizedStringTable statStrings;

        // Start is called before the first frame update
        public void Start()
        {
            // OnDestroy removes this subscription, so the controller reacts to toggles only while
            // it exists.
            Service<SupervisorService>.GetInstance().events.Toggle += toggleAction;
            // Templates are hidden so that only the rows produced from them through
            // UIController.createFromTemplate appear.
            statSectionHeaderTemplate.SetActive(false);
            statSectionHeaderWithStatTemplate.SetActive(false);
            statItemTemplate.SetActive(false);
            statItemGraphTemplate.SetActive(false);
            statItemTextTemplate.SetActive(false);
            statHeaderTemplate.SetActive(false);
        }

        private void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.Toggle -= toggleAction;
        }

        // Update is called once per frame
        public void Update()
        {
            // Example: three rows with the same tag are queued and flip on three successive
            // frames. Until all three are drained, toggleAction ignores a new toggle for that tag.
            if (itemsNeedingToggle.Count > 0)
            {
                if (itemsNeedingToggle[0].gameObject.activeSelf)
                {
                    itemsNeedingToggle[0].gameObject.SetActive(false);
                }
                else
                {
                    itemsNeedingToggle[0].gameObject.SetActive(true);
                }
                itemsNeedingToggle.RemoveAt(0);
            }
        }
        /// <summary>
        /// Replaces the current rows with those parsed from statSource; append adds them after the
        /// existing rows instead.
        /// </summary>
        public void init(object statSource, string[] tags = null)
        {
            init(parseObject(statSource, tags));
        }
        public void append(object statSource, string[] tags = null)
        {
            append(parseObject(statSource, tags));
        }

        public List<StatData> parseObject(object statSource, string[] tags = null)
        {
            // With no tags given, only fields whose StatInfoAttribute tags include "default" are
            // shown.
            if (tags == null) tags = new string[] { "default" };
            System.Type type = statSource.GetType();
            // A fresh instance supplies the default field values for comparison, so the source
            // type needs a public parameterless constructor.
            object defaultObject = Activator.CreateInstance(type);
            List<StatData> statData = new List<StatData>();
            List<StatData> buildchildStats = null;

            // GetMembers returns only public members, so stat attributes on non-public fields are
            // never seen.
            var members = type.GetMembers();
            for (int i = 0; i < members.Length; i++)
            {
                foreach (object attribute in members[i].GetCustomAttributes(true))
                {
                    StatInfoAttribute si = attribute as StatInfoAttribute;
                    if (si != null && si.tags.Intersect(tags).Any())
                    {
                        // The member is cast to FieldInfo, so the stat attributes must sit on
                        // fields; on a property this cast throws InvalidCastException.
                        FieldInfo fInfo = (FieldInfo)members[i];

                        var fieldVal = fInfo.GetValue(statSource);
                        var fieldValDefault = fInfo.GetValue(defaultObject);

                        // Values are compared by ToString. A field is listed if
                        // showEvenIfDefaultValue forces it, if it is non-null where the default is
                        // null, or if it prints differently from the default. For example, 0
                        // against a default of 0 is skipped, 5 against 0 is listed, and a null
                        // value is skipped unless forced.
                        if (si.showEvenIfDefaultValue || (fieldVal != null && fieldValDefault == null) || (fieldVal != null && fieldValDefault != null && fieldVal.ToString() != fieldValDefault.ToString()))
                        {
                            statData.Add(createFromField(si, statSource, fInfo));
                        }
                    }

                    StatUnpackAttribute su = attribute as StatUnpackAttribute;
                    if (su != null)
                    {
                        FieldInfo fInfo = (FieldInfo)members[i];
                        if (fInfo.GetValue(statSource) != null)
                        {
                            // The nested object is parsed with the same tags, and its rows follow
                            // the rows already collected, in member order.
                            buildchildStats = parseObject(fInfo.GetValue(statSource), tags);
                            if (buildchildStats.Count > 0)
                            {
                                // A heading is added only when the nested object produced rows and
                                // its title is not empty.
                                if (su.title != "")
                                {
                                    statData.Add(createHeading(su.title));
                                }
                                statData.AddRange(buildchildStats);
                            }
                        }
                        
                    }
                }            
            }
            return statData;
        }

        private StatData createHeading(string title)
        {
            // Section headings carry only a translated name; their toggleTag stays empty.
            return new StatData() { name = getTranslatedText(title), statType = StatData.StatType.SectionHeader };
        }

        private StatData createFromField(StatInfoAttribute stAttribute, object statSource, System.Reflection.FieldInfo fieldInfo)
        {
            StatData statData = new StatData();
            // The untranslated statName is kept in fieldName alongside the translated display
            // name.
            statData.name = getTranslatedText(stAttribute.statName);
            statData.fieldName = stAttribute.statName;
            System.Type statSourceType = statSource.GetType();
            // Numeric fields fill value for graph rows as well as the text; for example, an int 7
            // gives value 7 and stringValue "7".
            if (fieldInfo.FieldType == typeof(float))
            {
                statData.value = (float)fieldInfo.GetValue(statSource);
                statData.stringValue = statData.value.ToString();
            }
            else if (fieldInfo.FieldType == typeof(decimal))
            {
                statData.value = (float)(decimal)fieldInfo.GetValue(statSource);
                statData.stringValue = statData.value.ToString();
            }
            else if (fieldInfo.FieldType == typeof(int))
            {
                statData.value = (int)fieldInfo.GetValue(statSource);
                statData.stringValue = statData.value.ToString();
            }
            else if (fieldInfo.FieldType == typeof(WeightClass))
            {
                // The enum is read as its int so that WeightClassData can map it to a localized
                // display name; a value with no mapping is shown as the number.
                statData.value = (int)fieldInfo.GetValue(statSource);
                WeightClassData d = WeightClassData.getFromEnum((WeightClass)(int)statData.value);
                if (d != null)
                {
                    statData.stringValue = Localize.GetText(d.getTranslationKey(nameof(d.displayName)), d.displayName);
                }else
                {
                    statData.stringValue = statData.value.ToString();
                }
            }
            else if (fieldInfo.FieldType==typeof(ArmourFacings))
            {
                // Armour is shown as "fore / side / aft", for example "10 / 6 / 4"; value stays 0.
                ArmourFacings af = (ArmourFacings)fieldInfo.GetValue(statSource);
                statData.stringValue = af.foreArmour.ToString() + " / "
    + af.sideArmour.ToString() + " / "
    + af.aftArmour.ToString();
            }
            else
            {
                var dataToShow = fieldInfo.GetValue(statSource);
                if (dataToShow != null)
                {
                    if (stAttribute.typeHint == null)
                    {
                        statData.stringValue = dataToShow.ToString();
                        // For GameData sources, the text is looked up under the entity's
                        // translation key for this field, with the raw text as the fallback.
                        if (statSourceType.IsSubclassOf(typeof(GameData)))
                        {
                            statData.stringValue = Localize.GetText(((GameData)statSource).getTranslationKey(fieldInfo.Name), dataToShow.ToString());
                        }
                    }
                    else
                    {
                        // A ShipData hint uses the value's text as the lookup key for
                        // GameDataGlobal.find and shows that ship's localized display name. Any
                        // other hint leaves stringValue empty.
                        if (stAttribute.typeHint == typeof(ShipData))
                        {
                            ShipData shipData = GameDataGlobal.find<ShipData>(dataToShow.ToString());
                            statData.stringValue = Localize.GetText(shipData.getTranslationKey(nameof(shipData.displayName)), shipData.displayName);
                        }
                    }
                }
                else
                {
                    statData.stringValue = "";
                }
            }
            statData.statType = stAttribute.statType;
            // The icon comes from IconService by the attribute's icon key.
            statData.icon = Service<IconService>.GetInstance().getStatIcon(stAttribute.icon);
            return statData;
        }
        public void init(List<StatData> statData)
        {
            // Pending toggles are dropped together with the rows, so Update never flips a
            // destroyed row.
            for (int i=0; i<listedStats.Count; i++)
            {
                Destroy(listedStats[i].gameObject);
            }
            listedStats.Clear();
            itemsNeedingToggle.Clear();
            createStatList(statData);
        }
        
        public void append(List<StatData> statData)
        {
            createStatList(statData);
        }
        private void createStatList(List<StatData> statData)
        {
            // A null list adds nothing.
            if (statData != null)
            {
                for (int i = 0; i < statData.Count; i++)
                {
                    GameObject newStatGameObject;
                    // The row type picks the template; Item and any type not matched here use
                    // statItemTemplate.
                    if (statData[i].statType == StatData.StatType.ItemWithGraph)
                    {
                        newStatGameObject = UIController.createFromTemplate(statItemGraphTemplate);
                    }
                    else
                    if (statData[i].statType == StatData.StatType.Header)
                    {
                        newStatGameObject = UIController.createFromTemplate(statHeaderTemplate);
                    }
                    else
                    if (statData[i].statType == StatData.StatType.SectionHeader)
                    {
                        newStatGameObject = UIController.createFromTemplate(statSectionHeaderTemplate);
                    }
                    else
                    if (statData[i].statType == StatData.StatType.SectionHeaderWithStat)
                    {
                        newStatGameObject = UIController.createFromTemplate(statSectionHeaderWithStatTemplate);
                    }
                    else
                    if (statData[i].statType == StatData.StatType.ItemWithText)
                    {
                        newStatGameObject = UIController.createFromTemplate(statItemTextTemplate);
                    }
                    else
                    {
                        newStatGameObject = UIController.createFromTemplate(statItemTemplate);
                    }
                    // Every template needs an AbstractStatItem component for this init call.
                    AbstractStatItem ast = newStatGameObject.GetComponent<AbstractStatItem>();
                    ast.init(statData[i]);
                    listedStats.Add(ast);
                }
            }
        }

        public void toggleAction(object sender, GameEventArgsString e)
        {
            string toggleKey = e.val;
            List<string> tempTags = new List<string>();
            // Tags already queued are collected first. A toggle for a tag that is still being
            // applied is dropped, so a quick second click cannot queue the same rows again before
            // the first flip finishes.
            for (int i=0;  i < itemsNeedingToggle.Count; i++)
            {
                if (!tempTags.Contains(itemsNeedingToggle[i].toggleTag))
                {
                    tempTags.Add(itemsNeedingToggle[i].toggleTag);
                }
            }
            
            if (! tempTags.Contains(toggleKey))
            {
                // Every listed row with a matching tag is queued, including a header row that
                // carries the same tag.
                for (int i = 0; i < listedStats.Count; i++)
                {
                    if (listedStats[i].toggleTag == toggleKey)
                    {
                        itemsNeedingToggle.Add(listedStats[i]);
                    }
                }
            }
        }

        public string getTranslatedText(string key)
        {
            // Before localization finishes initializing, the raw key is returned, so rows built at
            // that point show keys instead of text.
            if (!LocalizationSettings.InitializationOperation.IsDone)
            {
                Debug.Log("Localization not initialized yet");
                return key;
            }
            if (statStrings == null)
            {
                statStrings = new LocalizedStringTable("Stats");
            }
            // A key that is missing from the table also falls back to itself.
            StringTableEntry e = statStrings.GetTable().GetEntry(key);
            if (e == null)
            {
                return key;
            }
            else
            {
                return e.LocalizedValue;
            }
        }

    }
}
