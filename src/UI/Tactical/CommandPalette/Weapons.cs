/*
 * Keeps one WeaponButton for each turret in the current ship selection. updateStates runs on
 * CommandPaletteUpdate and after the enable-all and disable-all buttons. It creates buttons for
 * new turrets, refreshes the status of listed ones and queues turrets that are no longer selected
 * in toRemove. Update then destroys the queued buttons and drops their entries.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;

using UnityEngine;

namespace JALNERO.UI.Tactical.CommandPalette
{
	class Weapons : PalettePageBase
	{
		/// <summary>
		/// Maps each listed turret to its button GameObject; entries leave only through the
		/// toRemove queue handled in Update.
		/// </summary>
		private Dictionary<TurretData, GameObject> listedTurretData = new Dictionary<TurretData, GameObject>();
		public List<TurretData> toRemove = new List<TurretData>();

		public GameObject weaponButtonTemplate;

		void Awake()
		{
			Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate += updateStates;
		}

		private void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate -= updateStates;
		}

		void Update()
		{
			// Removal happens here rather than in updateStates, whose loop over listedTurretData
			// cannot change that dictionary while enumerating it.
			for (int i = 0; i < toRemove.Count; i++)
			{
				UIController.removeButton(listedTurretData[toRemove[i]]);
				listedTurretData.Remove(toRemove[i]);
			}

			toRemove.Clear();
		}

		public void enableAllButton()
		{
			ShipSelection.setAllTurretStatus(true);
			// Calls updateStates directly with its default null arguments, so the page redraws
			// without waiting for the event.
			updateStates();
		}

		public void disableAllButton()
		{
			ShipSelection.setAllTurretStatus(false);
			updateStates();
		}

		public override void updateStates(object sender = null, GameEventArgs e = null)
		{
			allOff();
			List<TurretData> turrets = ShipSelection.getTurrets();
			Dictionary<bool, List<TurretData>> statusList = ShipSelection.getTurretsByStatus();

			for (int i = 0; i < turrets.Count; i++)
			{
				if (!listedTurretData.ContainsKey(turrets[i]))
				{
					GameObject button = UIController.createFromTemplate(weaponButtonTemplate, true, true);
					WeaponButton wb = button.GetComponent<WeaponButton>();
					// The status starts as On. A turret found in both the true and false lists of
					// getTurretsByStatus shows Half, one found only in false shows Off, and any
					// other stays On; both keys must exist in statusList.
					ShipSelection.ButtonStatus status = ShipSelection.ButtonStatus.On;

					if (statusList[true].Contains(turrets[i]) && statusList[false].Contains(turrets[i]))
					{
						status = ShipSelection.ButtonStatus.Half;
					}
					else if (statusList[false].Contains(turrets[i]))
					{
						status = ShipSelection.ButtonStatus.Off;
					}

					wb.init(turrets[i], status);
					listedTurretData.Add(turrets[i], button);
				}
				else
				{
					ShipSelection.ButtonStatus status = ShipSelection.ButtonStatus.On;

					if (statusList[true].Contains(turrets[i]) && statusList[false].Contains(turrets[i]))
					{
						status = ShipSelection.ButtonStatus.Half;
					}
					else if (statusList[false].Contains(turrets[i]))
					{
						status = ShipSelection.ButtonStatus.Off;
					}
					listedTurretData[turrets[i]].GetComponent<WeaponButton>().setStatus(status);

					// A turret that is selected again before Update runs is taken off the removal
					// queue, so its button survives.
					toRemove.Remove(turrets[i]);
				}
			}

			foreach (KeyValuePair<TurretData, GameObject> kvp in listedTurretData)
			{
				// The toRemove check keeps a turret from being queued twice when several updates
				// run before Update.
				if (!turrets.Contains(kvp.Key) && !toRemove.Contains(kvp.Key))
				{
					toRemove.Add(kvp.Key);
				}
			}
		}

		public void allOff()
		{
			foreach (CommandPaletteButton button in buttons.Values)
			{
				button.turnOff();
			}
		}
	}
}
