using JALNERO.Core.Data;
using UnityEngine;

/// <summary>
/// Holds an Effect reference on a GameObject; it has no behaviour of its own.
/// </summary>
public class EffectHolder : MonoBehaviour
{
    public Effect effect;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
