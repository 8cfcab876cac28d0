using UnityEngine;

namespace JALNERO.UI.Common.BarStats
{
    /// <summary>
    /// Contract for stat UI items that are initialised from a StatData.
    /// </summary>
    internal interface IStatItem
    {
        void init(StatData statData);
    }
}
