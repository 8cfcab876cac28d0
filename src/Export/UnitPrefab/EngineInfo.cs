/*
 * Unity component that holds one BillboardInfo, created with its field defaults.
 */
using UnityEngine;

namespace JALNERO.Export.UnitPrefab
{
    // COMPONENTS
	public class EngineInfo : MonoBehaviour 
	{
		public BillboardInfo billboardInfo = new BillboardInfo();
	}
}
