using UnityEngine;

/// <summary>
/// Marker component recording a prefab path.
/// </summary>
public class ItemStub : MonoBehaviour
{
    public string prefabPath;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
