/*
 * Plain record that carries one stat-list row from the parser to a row widget. statType picks
 * which template the list creates, and each row class reads only the fields it needs.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Database.Localization;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.UI.Common.BarStats{
    public class StatData
    {
        public enum StatType { ItemWithGraph, Header, SectionHeader, SectionHeaderWithStat,Item,ItemWithText}
        public Sprite icon;
        public string name;
        public float value;
        public float change;
        public string stringValue = "";
        public Color iconColor = Color.white;
        public Color nameColor = Color.white;
        /// <summary>
        /// Divisor for graph rows: the bar fill is value / maximum.
        /// </summary>
        public float maximum = 100;
        public Color valueColor = Color.white;
        public string stringChange = "";

        public StatType statType;
        public bool isHealthBar;
        public bool isToggle;
        public string toggleTag = "";
        internal string fieldName;
    }
}
