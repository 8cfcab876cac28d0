/*
 * Ship list grid contract: initialise, report ship or stack type, expose its transform, and get or
 * set its owning grid item.
 */
using UnityEngine;

namespace JALNERO.UI.Tactical.ShipList.Grids
{
    public interface IGrid
    {
        void init();

        ShipGridType GetGridType();

        IGridItem GetOwner();

        void SetOwner(IGridItem owner);

        Transform GetTransform();
    }
}
