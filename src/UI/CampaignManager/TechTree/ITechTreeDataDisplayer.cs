using JALNERO.Core.Data;

namespace JALNERO.UI.CampaignManager.TechTree
{
    /// <summary>
    /// Receives click, right-click, mouse-enter and mouse-exit callbacks for tech tree items, and
    /// returns the data of the currently selected item.
    /// </summary>
    public interface ITechTreeDataDisplayer
    {
        void techTreeItemClick(TechTreeUIItem techTreeItemData);

        void techTreeItemRightClick(TechTreeUIItem techTreeItemData);

        void techTreeItemMouseEnter(TechTreeUIItem techTreeItemData);

        void techTreeItemMouseExit(TechTreeUIItem techTreeItemData);

        TechTreeItemData getSelectedItemData();
    }
}
