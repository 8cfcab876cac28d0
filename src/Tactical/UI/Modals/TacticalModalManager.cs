/*
 * Keeps track of the one open tactical modal. TacticalModalChange events, subscribed in Start and
 * removed in OnDestroy, and close() both go through activateModal. That method closes the current
 * modal and then opens the requested one, toggling the overlays to match.
 */
using UnityEngine;
using JALNERO.UI.Tactical.StationManager;
using JALNERO.Core.Events.Args;

namespace JALNERO.Tactical.UI.Modals
{
	public class TacticalModalManager : MonoBehaviour
	{
		public enum TacticalModalTypes
		{
			None,
			BuildQueues
		}

		public BuildQueuesUI buildQueuesUi;
		public GameObject modalOverlay;
		public GameObject modalOverlayInvisible;

		TacticalModalTypes currentModal = TacticalModalTypes.None;
		
		void Start()
		{
			Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.TacticalModalChange += modalEventHandler;
		}

		void OnDestroy()
		{
			Service<JALNERO.Core.Supervisor.SupervisorService>.GetInstance().events.TacticalModalChange -= modalEventHandler;            
		}

		public void close()
		{
			// Choosing None hides both overlays without opening another modal.
			activateModal(TacticalModalManager.TacticalModalTypes.None, null);
		}

		private void modalEventHandler(object sender, GameEventTacticalModalArgs e)
		{
			activateModal(e.modalType, e.modalDataObject);
		}

		/// <summary>
		/// Asking for the already open type closes it first and then reopens it. For example,
		/// BuildQueues while BuildQueues is open calls closeModal and then reactivates it.
		/// </summary>
		public void activateModal(TacticalModalTypes modalType, object modalDataObject)
		{
			// Close out old one
			switch (currentModal)
			{
				case TacticalModalTypes.BuildQueues:
					buildQueuesUi.closeModal();
					break;
			}
			
			// Open new one
			currentModal = modalType;
			switch (currentModal)
			{
				case TacticalModalTypes.None:
					modalOverlay.SetActive(false);
					modalOverlayInvisible.SetActive(false);
					break;
				case TacticalModalTypes.BuildQueues:
					buildQueuesUi.gameObject.SetActive(true);
					modalOverlay.SetActive(true);
					modalOverlayInvisible.SetActive(false);
					break;
			}
		}

	}
}
