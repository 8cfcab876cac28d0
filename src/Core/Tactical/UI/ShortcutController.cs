/*
 * Runs a temporary shortcut mode in which module hotkeys act on either the ship module panel or
 * the station module panel. Entering a mode asks the chosen panel to assign shortcuts; only if
 * that succeeds does it swap the input category sets from "Main" to "ModuleShortcuts", announce
 * the change and highlight the panel. Leaving the mode, destroying the component, or running
 * longer than shortcutActiveTime restores the default category set, strips both panels' shortcuts
 * and removes both highlights. A failed assignment only sets the mode back to None and changes no
 * input state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using JALNERO.UI;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.UI.Tactical.Modules;
using JALNERO.UI.Tactical.StationManager;
using JALNERO.Core.Events.Args;

namespace JALNERO.Core.Tactical.UI
{
    public class ShortcutController : MonoBehaviour
    {   
        public enum ShortcutsMode
        {
            None = 0,
            ShipModules,
            StationModules
        }

        public ShortcutsMode shortcutsMode;

        /// <summary>
        /// Filled in Awake with every binding whose inputType starts with "ModuleShortcut".
        /// </summary>
        public List<GBInput.GBInput> moduleBindings = new List<GBInput.GBInput>();
        
        public ModulePanelController modulePanelController;
        public StationListManager stationModulePanelController;

        /// <summary>
        /// Timeout in seconds, measured with scaled Time.time from the latest successful
        /// activation.
        /// </summary>
        private float shortcutActiveTime = 5.0f;
        private float shortcutStartedAt;
        
        public void Awake()
        {
            moduleBindings = GBInputManager.getBindings().Values
                .ToList()
                .Where(x => x.inputType.StartsWith("ModuleShortcut"))
                .ToList();
        }
        
        private void Update()
        {
            if (shortcutsMode != ShortcutsMode.None)
            {   
                //  Just in case we get stuck in some weird mode where the shortcuts stay active, clear them after a
                //  certain amount of time. Not ideal, but it's a failsafe, so whatever.
                if (Time.time > shortcutStartedAt + shortcutActiveTime)
                {
                    configureForMode(ShortcutsMode.None);
                }
            }
        }
        
        /// <summary>
        /// Enters ship-module mode only when it is not already active and at least one ship is
        /// selected; otherwise, including pressing it again while active, it switches shortcuts
        /// off.
        /// </summary>
        public void toggleModuleShortcutsMode()
        {
            if (shortcutsMode != ShortcutsMode.ShipModules && ShipSelection.selectedShips.Count > 0)
            {
                clearIfActive();

                configureForMode(ShortcutsMode.ShipModules);
            }
            else
            {   
                configureForMode(ShortcutsMode.None);
            }
        }
        
        /// <summary>
        /// Unlike the ship version, this needs no selection: it toggles station-module mode on and
        /// off.
        /// </summary>
        public void toggleStationModuleShortcutsMode()
        {
            if (shortcutsMode != ShortcutsMode.StationModules)
            {
                clearIfActive();
                
                configureForMode(ShortcutsMode.StationModules);
            }
            else
            {   
                configureForMode(ShortcutsMode.None);
            }
        }

        /// <summary>
        /// Clears the other panel's shortcuts and restores default input before a new mode is
        /// configured, so the two panels never hold shortcuts at once.
        /// </summary>
        private void clearIfActive()
        {
            if (shortcutsMode != ShortcutsMode.None)
            {
                configureForMode(ShortcutsMode.None);
            }
        }
        
        /// <summary>
        /// The argument is ignored; it always turns shortcuts off.
        /// </summary>
        public void exitModuleShortcutsMode(object obj)
        {
            configureForMode(ShortcutsMode.None);
        }

        /// <summary>
        /// The field is set before the switch so the cases can revert it to None when
        /// assignShortcuts returns false.
        /// </summary>
        public void configureForMode(ShortcutsMode newShortcutsMode)
        {
            shortcutsMode = newShortcutsMode;
            
            switch (shortcutsMode)
            {   
                case ShortcutsMode.ShipModules:
                    if (modulePanelController.assignShortcuts())
                    {
                        GBInputManager.setCategorySetEnabled("Main", false);
                        GBInputManager.setCategorySetEnabled("ModuleShortcuts", true);

                        // Both successful paths announce "Main", the category set that was just
                        // turned off.
                        Service<SupervisorService>.GetInstance().events.FireInputEnableChange("Main");

                        Service<SupervisorService>.GetInstance().events.FireUIEffect(modulePanelController.gameObject,
                            JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention,
                            true);
                    }
                    else
                    {
                        shortcutsMode = ShortcutsMode.None;
                    }
                    
                    break;
				case ShortcutsMode.StationModules:
                    if (stationModulePanelController.assignShortcuts())
                    {
                        GBInputManager.setCategorySetEnabled("Main", false);
                        GBInputManager.setCategorySetEnabled("ModuleShortcuts", true);

                        Service<SupervisorService>.GetInstance().events.FireInputEnableChange("Main");

                        Service<SupervisorService>.GetInstance().events.FireUIEffect(stationModulePanelController.gameObject,
                            JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention,
                            true);
                    }
                    else
                    {
                        shortcutsMode = ShortcutsMode.None;
                    }

					break;

                default:
                    resetModuleShortcuts();
                    break;
            }  

            // The timer only starts when a mode actually took effect, so a failed assignment
            // leaves Update with nothing to time out.
            if (shortcutsMode != ShortcutsMode.None)
			{
				shortcutStartedAt = Time.time;
			}
        }

        /// <summary>
        /// Resets both panels whatever the current mode is, so it is valid to call when nothing is
        /// active, as OnDestroy does.
        /// </summary>
        private void resetModuleShortcuts()
        {
            GBInputManager.enableDefaultCategorySet();
            
            modulePanelController.removeShortcuts();
            stationModulePanelController.removeShortcuts();
            
            //  Cause everything to re-evaluate their active state, as we cleared some cached shortcut states up top
            Service<SupervisorService>.GetInstance().events.FireInputEnableChange("Main");

            Service<SupervisorService>.GetInstance().events.FireUIEffect(modulePanelController.gameObject,
                JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention,
                false);

            Service<SupervisorService>.GetInstance().events.FireUIEffect(stationModulePanelController.gameObject,
                JALNERO.Core.Events.Args.GameEventArgsHighlightElement.HighlightType.Attention,
                false);
        }
        
        public void OnDestroy()
        {
            resetModuleShortcuts();
        }
    }
}
