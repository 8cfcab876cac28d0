/*
 * Registers every named input binding used by the game, groups them into categories, and attaches
 * those categories to named category sets. Each binding comes from a GBInputManager.set call that
 * takes a primary key, an optional modifier list, an alternate key and that key's own modifier
 * list. Chained setters then add the binding's category, display or summary name, and priority.
 * The order is fixed: reset first, then set creation, then category and binding registration, and
 * BuildPriorities once at the end, after every binding exists, including the demo-only one.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.GBInput;
using JALNERO.Sys;

namespace JALNERO.Inputs
{

	public class InputInit
	{
		/// <summary>
		/// Static and stateless; all the configuration lives in GBInputManager, so a second call
		/// repeats the whole sequence starting from reset.
		/// </summary>
		public static void init() {
			// -- SET-UP KEY CATEGORIES -- //
			GBInputManager.reset();
			GBInputManager.createCategorySet("Main", true);									// The main set for normal scenes & gameplay
			GBInputManager.createCategorySet("ModuleShortcuts", false);					// The planet scene has its own set for using modules while in a build site
			
			// A category is attached to its set before its bindings are registered. Interfaces,
			// Orders and Groups go into Main, while Modules and Starmap each go into their own
			// set.
			GBInputManager.addCategoryToSet("Main", "Interfaces");
			GBInputManager.set("TacticalOverview", KeyCode.Space).setCategory("Interfaces");
			GBInputManager.set("OpenBuildQueues", KeyCode.B).setCategory("Interfaces");

			GBInputManager.addCategoryToSet("Main", "Orders");
			// The form set(name, key, default, altKey) gives a second key with no modifiers, so
			// either Shift key triggers SelectAdd; default leaves the modifier list unset.
			GBInputManager.set("SelectAdd", KeyCode.LeftShift, default, KeyCode.RightShift).setCategory("Orders");
			GBInputManager.set("OrderAttack", KeyCode.LeftControl).setCategory("Orders");						// as in hold the Attack move button 
			// Hold state is switched on by binding name, after that binding's set call.
			// OrderAttack, OrderGuard, OrderRepair and OrderAttackTurrets are the four bindings in
			// this method that get it.
			GBInputManager.setHasActiveHoldState("OrderAttack", true);
			GBInputManager.set("OrderStop", KeyCode.X).setCategory("Orders");
			GBInputManager.set("OrderMove", KeyCode.M).setCategory("Orders");							// as in KeyMoveTo
			GBInputManager.set("OrderMoveBackwards", KeyCode.N).setCategory("Orders");					// as in KeyMoveBack
			GBInputManager.set("OrderRetreat", KeyCode.J).setCategory("Orders");
			GBInputManager.set("OrderGuard", KeyCode.G).setCategory("Orders");
			GBInputManager.set("OrderCapture", KeyCode.C).setCategory("Orders");
			GBInputManager.setHasActiveHoldState("OrderGuard", true);
			GBInputManager.set("OrderDock", KeyCode.R).setCategory("Orders");
			GBInputManager.set("OrderMineNearest", KeyCode.U).setCategory("Orders");
			GBInputManager.set("OrderDetonate", KeyCode.L).setCategory("Orders");
			GBInputManager.set("OrderRepair", KeyCode.E).setCategory("Orders");
			GBInputManager.setHasActiveHoldState("OrderRepair", true);
			GBInputManager.set("OrderAttackTurrets", KeyCode.Z).setCategory("Orders");
			GBInputManager.set("OrderHoldFire", KeyCode.H).setCategory("Orders");
			GBInputManager.set("OrderMaxRange", KeyCode.K).setCategory("Orders");
			GBInputManager.set("OrderStanceChange", KeyCode.Slash).setCategory("Orders");				//('/' | handled in ShipIcon, equivalent to KeyMaxRange)

			GBInputManager.setHasActiveHoldState("OrderAttackTurrets", true);

			// The primary and alternate entries use the same key and differ only in which side's
			// modifier is required, for example LeftShift+T or RightShift+T. The modifier list is
			// the only thing that separates OrderDockAll (Shift+R) from OrderDock (plain R) above.
			GBInputManager.set("OrderLaunchAll", KeyCode.T, new List<KeyCode>() { KeyCode.LeftShift }, KeyCode.T, new List<KeyCode>() { KeyCode.RightShift }).setCategory("Orders");			// As in KeyLaunchAll
			GBInputManager.set("OrderDockAll", KeyCode.R, new List<KeyCode>() { KeyCode.LeftShift }, KeyCode.R, new List<KeyCode>() { KeyCode.RightShift }).setCategory("Orders");				// As in KeyDockAll
			GBInputManager.set("SelectAllFighters", KeyCode.F, new List<KeyCode>() { KeyCode.LeftAlt }, KeyCode.F, new List<KeyCode>() { KeyCode.RightAlt }).setCategory("Orders");		// As in KeyFormationGroup1

			// The four scroll directions share the summary name "Move camera"; each keeps its own
			// binding name and pairs a WASD key with an arrow key as its alternate.
			GBInputManager.set("ScrollUp", KeyCode.W, default, KeyCode.UpArrow).setCategory("Camera").setSummaryName("Move camera");
			GBInputManager.set("ScrollDown", KeyCode.S, default, KeyCode.DownArrow).setCategory("Camera").setSummaryName("Move camera");
			GBInputManager.set("ScrollLeft", KeyCode.A, default, KeyCode.LeftArrow).setCategory("Camera").setSummaryName("Move camera");
			GBInputManager.set("ScrollRight", KeyCode.D, default, KeyCode.RightArrow).setCategory("Camera").setSummaryName("Move camera");

			// Keys are not unique across bindings here. Mouse2 is the primary key of both
			// ScrollVertical2 and SelectFocus, and the Shift and Alt keys used for camera control
			// are also bound in Orders.
			GBInputManager.set("ScrollVertical2", KeyCode.Mouse2, default, KeyCode.LeftBracket).setCategory("Camera");
			GBInputManager.set("ScrollFast", KeyCode.LeftShift, default, KeyCode.RightShift).setCategory("Camera").setDisplayName("Move camera faster");
			GBInputManager.set("SelectFocus", KeyCode.Mouse2, default, KeyCode.F).setCategory("Camera");		// As in camera focus on selected
			GBInputManager.set("BoxFocus", KeyCode.LeftAlt, default, KeyCode.RightAlt).setCategory("Camera");		// As in camera focus on selection boxes
			
			GBInputManager.set("Select", KeyCode.Mouse0).setCategory("Cursor");
			GBInputManager.set("GiveOrder", KeyCode.Mouse1).setCategory("Cursor");
			// These reuse the exact binding that is stored for Select or GiveOrder instead of
			// naming keys, so Select and GiveOrder must be set above this point for the lookup to
			// find them. None of these bindings gets a setCategory call.
			GBInputManager.set("MoveOrderCancel", GBInputManager.getBindings()["Select"]).setDisplayName("Cancel");
			GBInputManager.set("MoveOrderSetHeight", GBInputManager.getBindings()["Select"]).setDisplayName("Set height");
			GBInputManager.set("MoveOrderConfirm", GBInputManager.getBindings()["GiveOrder"]).setDisplayName("Confirm");
			// The only binding in this method given an explicit priority, through SetPriority(1);
			// Left Control is also the key for OrderAttack.
			GBInputManager.set("MoveOrderDirectionModifier", KeyCode.LeftControl, default, KeyCode.RightControl).setCategory("Cursor").SetPriority(1).setDisplayName("Set direction");

			GBInputManager.set("Screenshot", KeyCode.F11).setCategory("Tools");
			GBInputManager.set("ToggleUI", KeyCode.Tab).setCategory("Tools");
			GBInputManager.set("Console", KeyCode.BackQuote, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.BackQuote, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Tools");
			// ResetGame is registered only when the SystemService instance reports a demo run;
			// otherwise the name never exists.
			if(Service<SystemService>.GetInstance().runAsDemo())
				GBInputManager.set("ResetGame", KeyCode.Insert).setCategory("Tools");

			GBInputManager.set("PhotoModeOn", KeyCode.F10).setCategory("PhotoMode");
			// Like the move-order bindings, camera rotation reuses the GiveOrder binding and has
			// no category.
			GBInputManager.set("RotatePhotoCamera", GBInputManager.getBindings()["GiveOrder"]).setDisplayName("Rotate camera");
			GBInputManager.set("ClosePhotoMode", KeyCode.Escape).setCategory("PhotoMode").setDisplayName("Close photo mode");
			GBInputManager.set("TakePhoto", KeyCode.T).setCategory("PhotoMode").setDisplayName("Take photo");
			GBInputManager.set("FrameAdvance", KeyCode.Period).setCategory("PhotoMode").setDisplayName("Frame advance");
				
			// Modules is the only category added to ModuleShortcuts. Its number keys are the same
			// ones that Groups, a Main category, uses for SelectGroup and AssignGroup. Q selects
			// ship shortcuts and Shift+Q selects station shortcuts.
			GBInputManager.addCategoryToSet("ModuleShortcuts", "Modules");
			GBInputManager.set("ShipModuleShortcuts", KeyCode.Q).setCategory("Modules");
			GBInputManager.set("StationModuleShortcuts", KeyCode.Q, new List<KeyCode>() { KeyCode.LeftShift }, KeyCode.Q, new List<KeyCode>() { KeyCode.RightShift }).setCategory("Modules");
			GBInputManager.set("ModuleShortcut1", KeyCode.Alpha1).setCategory("Modules");
			GBInputManager.set("ModuleShortcut2", KeyCode.Alpha2).setCategory("Modules");
			GBInputManager.set("ModuleShortcut3", KeyCode.Alpha3).setCategory("Modules");
			GBInputManager.set("ModuleShortcut4", KeyCode.Alpha4).setCategory("Modules");
			GBInputManager.set("ModuleShortcut5", KeyCode.Alpha5).setCategory("Modules");
			GBInputManager.set("ModuleShortcut6", KeyCode.Alpha6).setCategory("Modules");
			GBInputManager.set("ModuleShortcut7", KeyCode.Alpha7).setCategory("Modules");
			GBInputManager.set("ModuleShortcut8", KeyCode.Alpha8).setCategory("Modules");
			GBInputManager.set("ModuleShortcut9", KeyCode.Alpha9).setCategory("Modules");
			// Shortcut 10 uses Alpha0, the key after 9 on the number row; the group bindings below
			// follow the same layout of 1 to 9, then 0.
			GBInputManager.set("ModuleShortcut10", KeyCode.Alpha0).setCategory("Modules");
				
			GBInputManager.addCategoryToSet("Main", "Groups");
			GBInputManager.set("SelectGroup1", KeyCode.Alpha1).setCategory("Groups");
			GBInputManager.set("SelectGroup2", KeyCode.Alpha2).setCategory("Groups");
			GBInputManager.set("SelectGroup3", KeyCode.Alpha3).setCategory("Groups");
			GBInputManager.set("SelectGroup4", KeyCode.Alpha4).setCategory("Groups");
			GBInputManager.set("SelectGroup5", KeyCode.Alpha5).setCategory("Groups");
			GBInputManager.set("SelectGroup6", KeyCode.Alpha6).setCategory("Groups");
			GBInputManager.set("SelectGroup7", KeyCode.Alpha7).setCategory("Groups");
			GBInputManager.set("SelectGroup8", KeyCode.Alpha8).setCategory("Groups");
			GBInputManager.set("SelectGroup9", KeyCode.Alpha9).setCategory("Groups");
			GBInputManager.set("SelectGroup10", KeyCode.Alpha0).setCategory("Groups");

			// Groups was already added to Main above; this call names the same pair again.
			GBInputManager.addCategoryToSet("Main", "Groups");
			// Each assign binding uses the same number key as its matching select binding, plus
			// Control on either side; for example, Ctrl+3 assigns group 3 while plain 3 selects
			// it.
			GBInputManager.set("AssignGroup1", KeyCode.Alpha1, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha1, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup2", KeyCode.Alpha2, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha2, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup3", KeyCode.Alpha3, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha3, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup4", KeyCode.Alpha4, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha4, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup5", KeyCode.Alpha5, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha5, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup6", KeyCode.Alpha6, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha6, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup7", KeyCode.Alpha7, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha7, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup8", KeyCode.Alpha8, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha8, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup9", KeyCode.Alpha9, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha9, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");
			GBInputManager.set("AssignGroup10", KeyCode.Alpha0, new List<KeyCode>() { KeyCode.LeftControl }, KeyCode.Alpha0, new List<KeyCode>() { KeyCode.RightControl }).setCategory("Groups");

			// No addCategoryToSet call in this method attaches the Other category to a set, and
			// the same is true of Camera, Cursor, Tools and PhotoMode.
			GBInputManager.set("ToggleSpeed", KeyCode.Y).setCategory("Other");
			GBInputManager.set("TacticalPause", KeyCode.Pause).setCategory("Other");
			GBInputManager.set("IconOverlay", KeyCode.O).setCategory("Other");

			// -- STARMAP SCENE -- //
			GBInputManager.createCategorySet("StarmapShortcuts", false);
			// Starmap gets a set of its own. Its keys B, N, M, Z and X repeat keys already bound
			// to OpenBuildQueues, OrderMoveBackwards, OrderMove, OrderAttackTurrets and OrderStop.
			GBInputManager.addCategoryToSet("StarmapShortcuts", "Starmap");
			GBInputManager.set("NextTurn", KeyCode.Backspace).setCategory("Starmap");
			GBInputManager.set("IdleShipyard", KeyCode.V).setCategory("Starmap");
			GBInputManager.set("Loadouts", KeyCode.B).setCategory("Starmap");
			GBInputManager.set("TechTree", KeyCode.N).setCategory("Starmap");
			GBInputManager.set("ReverseEngineering", KeyCode.M).setCategory("Starmap");
			GBInputManager.set("FleetsTab", KeyCode.Z).setCategory("Starmap");
			GBInputManager.set("StationTab", KeyCode.X).setCategory("Starmap");
			// Called once, after the final set call, so it works over the complete list of
			// bindings that this method registered.
			GBInputManager.BuildPriorities();
		}
	}

}
