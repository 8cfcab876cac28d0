/*
 * Contract for grid items that expose their Unity game object.
 */
using UnityEngine;

namespace JALNERO.UI.Tactical.ShipList.Grids
{
    /// <summary>
    /// Contract for grid items that expose their Unity game object.
    /// </summary>
    public interface IGridItem
    {
        GameObject getGameObject();
    }
}
