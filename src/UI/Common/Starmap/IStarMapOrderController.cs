using JALNERO.Core.Starmap;

namespace JALNERO.UI.Common.Starmap
{
    /// <summary>
    /// Contract for setting a starmap course to a given star system.
    /// </summary>
    internal interface IStarMapOrderController
    {
        void setCourseTo(StarSystem starSystem);
    }
}
