/*
 * When the splash animation finishes, loads the editor scene if the "-editor" command-line
 * argument is present; otherwise it loads the main menu scene named by PauseMenuController.
 */
using JALNERO.Core;
using JALNERO.Core.GBInput;
using JALNERO.Core.Supervisor;
using JALNERO.Inputs;
using JALNERO.Menu;
using JALNERO.Sys;
using JALNERO.UI;
using JALNERO.UI.SystemMenus;
using System;
using System.Collections;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Logic = System.Collections.Hashtable;

namespace JALNERO.Menu
{
	public class Splash : MonoBehaviour
	{
		public void onAnimationComplete()
		{
			var args = Environment.GetCommandLineArgs();
			var launchInEditorMode = false;
			// Jump straight to mission editor if -editor flag is set
			for (var i = 0; i < args.Length; i++)
				if (args[i] == "-editor") {
					// The loop does not stop at the match; this flag is what keeps the main menu
					// load from also running.
					launchInEditorMode = true;
					SceneManager.LoadScene("editor");
				}
            
			if (!launchInEditorMode)
				SceneManager.LoadScene(PauseMenuController.mainMenuSceneName);
		}
		
	}
}
