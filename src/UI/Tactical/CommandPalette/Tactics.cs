/*
 * Drives the tactics page of the command palette: buttons and dropdowns write formation, weapon,
 * manoeuvre and target-priority orders to ShipSelection, and updateStates reads those settings
 * back to redraw the page. Awake collects the two dropdowns' menu items and hooks updateStates to
 * the supervisor's CommandPaletteUpdate event, which OnDestroy unhooks. Each menu item carries its
 * own label text as data, so a selection reaches the AIControl string parsers as that text. The
 * selection can hold several ships, so a redraw may light several formation buttons or list
 * several priorities at once.
 */
using System.Collections.Generic;
using JALNERO.Core;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.UI;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.UI.Widgets.Dropdown;

namespace JALNERO.UI.Tactical.CommandPalette
{ 
	class Tactics : PalettePageBase
	{
		public GameObject subsystemTargetList;
		public GameObject enemyTargetList;
		public MenuItem[] subsystemMenuItems;
		public MenuItem[] targetMenuItems;

		public Toggle weaponStatus;
		public Toggle maneuverStatus;

		public Sprite check;
		public Sprite halfCheck;

		void Awake()
		{
			// This subscription is paired with the unsubscribe in OnDestroy, so the event stops
			// calling this page once it is destroyed.
			Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate += updateStates;
			// Each list is switched on only while collecting and then hidden again, because
			// GetComponentsInChildren with no argument skips inactive children.
			subsystemTargetList.SetActive(true);
			subsystemMenuItems = subsystemTargetList.GetComponentsInChildren<MenuItem>();
			subsystemTargetList.SetActive(false);
			enemyTargetList.SetActive(true);
			targetMenuItems = enemyTargetList.GetComponentsInChildren<MenuItem>();
			enemyTargetList.SetActive(false);

			MenuItem.DataDelegate subsystemDelegate = subsystemTargetSelected;
			MenuItem.DataDelegate enemyDelegate = enemyTargetSelected;

			for (int i = 0; i < subsystemMenuItems.Length; i++)
			{
				// The label text becomes the item's data and is what subsystemTargetSelected
				// receives, so each label must be a spelling that
				// subsystemTargetPriorityFromString accepts.
				subsystemMenuItems[i].data = subsystemMenuItems[i].label.text;
				subsystemMenuItems[i].init(subsystemDelegate);
			}

			for (int i = 0; i < targetMenuItems.Length; i++)
			{
				// Enemy targets use the same scheme: the label text is parsed by
				// enemyPriorityFromString when the item is chosen.
				targetMenuItems[i].data = targetMenuItems[i].label.text;
				targetMenuItems[i].init(enemyDelegate);
			}
		}

		private void OnDestroy()
		{
			Service<SupervisorService>.GetInstance().events.CommandPaletteUpdate -= updateStates;
		}

		public void subsystemTargetSelected(object nameObj)
		{
			// nameObj is the label string stored as data in Awake; the cast throws for any other
			// type.
			ShipSelection.setSubsystemPriority(AIControl.subsystemTargetPriorityFromString((string)nameObj));
		}

		public void enemyTargetSelected(object nameObj)
		{
			ShipSelection.setEnemyPriority(AIControl.enemyPriorityFromString((string)nameObj));
		}

		public void formationLineButton()
		{
			ShipSelection.setFormation(FormationShapes.Line);
		}

		public void formationDeltaButton()
		{
			ShipSelection.setFormation(FormationShapes.Delta);
		}

		public void formationCrossButton()
		{
			ShipSelection.setFormation(FormationShapes.Cross);
		}

		public void formationClawButton()
		{
			ShipSelection.setFormation(FormationShapes.Claw);
		}

		public void formationWallButton()
		{
			ShipSelection.setFormation(FormationShapes.Wall);
		}

		public void weaponsFree()
		{
			// A Half status matches neither case, so no weapon behaviour is set.
			switch (UI.Widgets.Toggle.ToggleLib.getStatus(weaponStatus, check, halfCheck))
			{
				case ShipSelection.ButtonStatus.On:
					ShipSelection.setWeaponBehaviour(WeaponBehaviours.FireAtWill);
					break;
				case ShipSelection.ButtonStatus.Off:
					ShipSelection.setWeaponBehaviour(WeaponBehaviours.HoldFire);
					break;
			}
		}

		public void maneuver()
		{
			// As with weapons, a Half status sets no manoeuvre behaviour.
			switch (UI.Widgets.Toggle.ToggleLib.getStatus(maneuverStatus, check, halfCheck))
			{
				case ShipSelection.ButtonStatus.On:
					ShipSelection.setManeouverBehaviour(ManeouverBehaviours.Maneouver);
					break;
				case ShipSelection.ButtonStatus.Off:
					ShipSelection.setManeouverBehaviour(ManeouverBehaviours.HoldStation);
					break;
			}
		}

		public override void updateStates(object sender, GameEventArgs e)
		{
			// Clearing every button first means only the shapes present in the current selection
			// end up lit, and with mixed formations several can be on together.
			allOff();

			List<FormationShapes> formation = ShipSelection.getFormation();

			if (formation.Contains(FormationShapes.Line))
				buttons["Line"].turnOn();
			if (formation.Contains(FormationShapes.Wall))
				buttons["Wall"].turnOn();
			if (formation.Contains(FormationShapes.Cross))
				buttons["Cross"].turnOn();
			if (formation.Contains(FormationShapes.Claw))
				buttons["Claw"].turnOn();
			if (formation.Contains(FormationShapes.Delta))
				buttons["Delta"].turnOn();

			// The same check and halfCheck sprites that weaponsFree and maneuver read are used
			// here to show the selection's state on each toggle.
			UI.Widgets.Toggle.ToggleLib.setStatus(ShipSelection.getWeaponBehaviourFireAtWill(), weaponStatus, check, halfCheck);
			UI.Widgets.Toggle.ToggleLib.setStatus(ShipSelection.getManeouverBehaviourManeouver(), maneuverStatus, check, halfCheck);

			List<AIControl.SubsystemPriorities> subPriorities = ShipSelection.getSubsystemPriority();

			// The dropdown label is taken from the first menu item, so the subsystem list needs at
			// least one item.
			Text subPriorityText = subsystemMenuItems[0].dropDownLabel;

			// A single priority is shown alone; otherwise all are joined, e.g. priorities X and Y
			// show as "X, Y", and an empty list gives an empty label.
			if (subPriorities.Count == 1)
			{
				subPriorityText.text = AIControl.subsystemTargetPriorityToString(subPriorities[0]);
			}
			else
			{
				List<string> subsystems = new List<string>();

				for (int i = 0; i < subPriorities.Count; i++)
				{
					subsystems.Add(AIControl.subsystemTargetPriorityToString(subPriorities[i]));
				}

				subPriorityText.text = string.Join(", ", subsystems.ToArray());
			}

			List<AIControl.EnemyPriorities> enemyPriorities = ShipSelection.getEnemyPriority();

			// The enemy label is taken from the first target item, so that list also needs at
			// least one item.
			Text enemyPriorityText = targetMenuItems[0].dropDownLabel;

			if (enemyPriorities.Count == 1)
			{
				enemyPriorityText.text = AIControl.enemyPriorityToString(enemyPriorities[0]);
			}
			else
			{
				List<string> enemies = new List<string>();

				for (int i = 0; i < enemyPriorities.Count; i++)
				{
					enemies.Add(AIControl.enemyPriorityToString(enemyPriorities[i]));
				}

				enemyPriorityText.text = string.Join(", ", enemies.ToArray());
			}
		}

		public void allOff()
		{
			// Turns off every entry in the inherited buttons dictionary, which updateStates relies
			// on before it relights the active formations.
			foreach(CommandPaletteButton button in buttons.Values)
			{
				button.turnOff();
			}
		}
	}
}
