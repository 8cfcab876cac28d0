/*
 * Attribute that describes a member as a displayable stat: a required name plus an optional unit,
 * type hint, icon, stat type, tags and a flag to show it even at its default value. Every argument
 * except the name has a default, so the name alone is enough.
 */
using JALNERO.UI.Common.BarStats;

namespace JALNERO.Core.Attributes
{
    public class StatInfoAttribute : System.Attribute
    {
        public string statName;
        public string unit;
        public System.Type typeHint;
        public string icon;
        public StatData.StatType statType;
        public string[] tags;
        public bool showEvenIfDefaultValue;

        public StatInfoAttribute(string statName, string unit = "", System.Type typeHint = null, string icon = "",
            StatData.StatType statType = StatData.StatType.Item, string[] tags = null, bool showEvenIfDefaultValue = false)
        {
            this.statName = statName;
            this.unit = unit;
            this.typeHint = typeHint;
            this.icon = icon;
            this.statType = statType;
            // A null tags argument becomes a one-element array holding "default", so tags is never
            // null after construction; an empty array passed in stays empty.
            this.tags = tags == null ? new[] { "default" } : tags;
            this.showEvenIfDefaultValue = showEvenIfDefaultValue;
        }
    }
}
