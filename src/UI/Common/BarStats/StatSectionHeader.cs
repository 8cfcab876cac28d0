/*
 * Section heading row that shows only a name and keeps its toggle tag.
 */
using TMPro;

namespace JALNERO.UI.Common.BarStats {
    public class StatSectionHeader : AbstractStatItem
    {
        public override void init(StatData stat)
        {
            nameText.text = stat.name;
            toggleTag = stat.toggleTag;
        }       
    }
}
