/*
 * Any click on this object raises CommandPaletteUpdate so that subscribed palette pages refresh.
 */
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALNERO.UI.Tactical.CommandPalette
{
	class TriggerUpdateEvent : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData data)
		{
			Service<SupervisorService>.GetInstance().events.FireCommandPaletteUpdate();
		}
	}
}
