/*
 * Grid that holds ship entries: it reports the Ship grid type, has no owner and ignores SetOwner.
 * init must run first, because GetTransform returns the transform cached there.
 */
using UnityEngine;
using JALNERO.UI.Tactical.ShipList;

namespace JALNERO.UI.Tactical.ShipList.Grids
{
    public class ShipListGrid:MonoBehaviour, IGrid
    {
        private Transform myTransform;
        public void init()
        {
            myTransform = transform;
        }

        public ShipGridType GetGridType()
        {
            return ShipGridType.Ship;
        }

        public IGridItem GetOwner()
        {
            return null;
        }

        public Transform GetTransform()
        {
            return myTransform;
        }

        public void SetOwner(IGridItem owner)
        {
        }
    }
}
