/*
 * Contract for a part that can be targeted, exposing its owner, game object, data, hull, id, and
 * queue length.
 */
using JALNERO.Core.Data;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    public interface ITargettablePart
    {
        OperationsControl getOps();

        GameObject getGameObject();

        GameData getGameData();

        Hull getHullObject();

        string getId();

        int GetQueueLength();
    }
}
