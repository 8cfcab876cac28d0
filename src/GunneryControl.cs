using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

/// <summary>
/// Lists turret and barrel parts, with weapon data keyed by part transform. The dictionary is not
/// serialized by Unity.
/// </summary>
public class GunneryControl : MonoBehaviour
{
    public List<Transform> turretParts = new List<Transform>();
    public List<Transform> barrelParts = new List<Transform>();
    public Dictionary<Transform, WeaponData> partWeaponData = new Dictionary<Transform, WeaponData>();

    public OperationsControl ops;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
