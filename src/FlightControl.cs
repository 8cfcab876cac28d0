using UnityEngine;

/// <summary>
/// Moves forward at a fixed 400 units per second only when controlType is "projectile".
/// </summary>
public class FlightControl : MonoBehaviour
{
    public string controlType = "";

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(controlType == "projectile")
        {
            this.transform.Translate(0f, 0f, Time.deltaTime * 400f);
        }
    }
}
