/*
 * Holds port settings for an object that is to be swapped for another prefab. bindToNewObject
 * copies them onto a new ReplaceMe on the given object.
 */
using System.Collections.Generic;
using JALNERO.Core;
using UnityEngine;

public class ReplaceMe : MonoBehaviour
{
    public string replaceWithPrefab = "";
    public List<PortModuleTypes> portModuleType = new List<PortModuleTypes>();
    public SubsystemTypes subsystemType;
    public PortSizes portSize;
    public int portNumber = 0;
    public string portName = "Gun Port";
    public float horizontalArc = -1f;

    /// <summary>
    /// Copies only the prefab path, subsystem type, port size, number and arc. portModuleType and
    /// portName keep their defaults on the copy.
    /// </summary>
    public ReplaceMe bindToNewObject(GameObject newObject)
    {
        ReplaceMe componenent = newObject.AddComponent<ReplaceMe>();
        componenent.replaceWithPrefab = this.replaceWithPrefab;
        componenent.subsystemType = this.subsystemType;
        componenent.portSize = this.portSize;
        componenent.portNumber = this.portNumber;
        componenent.horizontalArc = this.horizontalArc;
        return componenent;
    }
}
