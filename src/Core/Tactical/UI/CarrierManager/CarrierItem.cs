/*
 * Unity component holding a carrier's UI Image and the ShipStock it stands for.
 */
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.GameState;
using JALNERO.Core.Supervisor;
using JALNERO.Core.GameState.Stock;

namespace JALNERO.Core.Tactical.UI.CarrierManager
{
    public class CarrierItem : MonoBehaviour
    {
        public UnityEngine.UI.Image carrierImage;
        public ShipStock carrier;
    }
}
