/*
 * Grid that holds stack entries. Unlike the ship grid, it keeps the item it belongs to. init
 * caches the transform and hides the grid, so the grid stays invisible until other code activates
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALNERO.UI.Tactical.ShipList;

namespace JALNERO.UI.Tactical.ShipList.Grids
{
    public class StackListGrid: MonoBehaviour, IGrid
    {
        private IGridItem _owner;
        private Transform myTransform;

        public void init()
        {
            myTransform = transform;
            gameObject.SetActive(false);
        }

        public ShipGridType GetGridType()
        {
            return ShipGridType.Stack;
        }

        public IGridItem GetOwner()
        {
            return _owner;
        }

        public Transform GetTransform()
        {
            return myTransform;
        }

        public void SetOwner(IGridItem owner)
        {
            _owner = owner;
        }
    }
}
