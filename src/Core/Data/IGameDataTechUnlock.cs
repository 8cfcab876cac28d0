/*
 * Contract for tech tree entries, giving the prefab name, icon, display name, visibility on the
 * tree, description, and the reverse-engineering requirement as an integer.
 */
using UnityEngine;

namespace JALNERO.Core.Data
{
    public interface IGameDataTechUnlock
    {
        string getPrefabName();

        Sprite getIcon();

        string getDisplayName();

        bool getVisibleOnTechTree();

        string getDescription();

        int GetReverseEngineeringRequired();
    }
}
