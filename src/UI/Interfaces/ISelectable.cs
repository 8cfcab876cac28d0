/*
 * Contract for UI elements that refresh their own highlight state.
 */
using JALNERO.UI.CampaignManager;
using JALNERO.UI.Common;

namespace JALNERO.UI.Interfaces
{
    public interface ISelectable
    {
        void updateHighlightState();
    }
}
