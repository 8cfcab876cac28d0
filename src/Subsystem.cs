/*
 * Data component describing a ship subsystem: its type, module types, port size and prefab path.
 */
using System.Collections.Generic;
using JALNERO.Core;
using UnityEngine;

public class Subsystem : MonoBehaviour
{
    public SubsystemTypes type = SubsystemTypes.Turret;
    public string name;
    public List<PortModuleTypes> portModuleType = new List<PortModuleTypes>();
    public PortSizes portSize;
    public string prefabPath;
}
