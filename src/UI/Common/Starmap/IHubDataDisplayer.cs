using System.Collections.Generic;
using JALNERO.Core.Starmap;

namespace JALNERO.UI.Common.Starmap
{
    /// <summary>
    /// Contract for a starmap hub display: it takes primary actions on any object and secondary
    /// actions on a star system, reports the selected system and fleets, refreshes the selected
    /// hub, registers changes, and handles pointer enter and exit.
    /// </summary>
    public interface IHubDataDisplayer
    {
        void PrimaryAction(object item);

        void registerChange();

        StarSystem getSelectedStarSystem();

        void refreshSelectedHub();

        void secondaryAction(StarSystem starSystem);

        List<StarFleet> getSelectedFleets();
        
        void PointerEnterHub(StarSystem starSystem);

        void PointerExitHub(StarSystem starSystem);
    }
}
