/*
 * Performs the one-time startup for the shared system service. boot sets the thread culture,
 * initialises the static data tables, AI tools and input systems, and then creates, loads and
 * activates the system options with the audio mixer. bootComplete makes repeat calls do nothing
 * until Service.Init replaces the instance. Demo mode is always false here, and the two arrays
 * list the campaign folder names for demo and production builds.
 */
using UnityEngine;
using JALNERO.Core.GameState;

using System.Globalization;
using System.Threading;

using JALNERO.Core.Data;
using JALNERO.Core;
using JALNERO.Core.Tactical.TacticalAI;
using JALNERO.Core.Database;
using JALNERO.Core.Campaign;
using System;
using JALNERO.Core.Tactical;
using JALNERO.Core.GBInput;

namespace JALNERO.Sys
{
	public class SystemService : Service<SystemService>
	{
		/// <summary>
		/// The demo list is a subset of the production list that follows.
		/// </summary>
		public string[] allowedDemoCampaignFolders = {
			"official-prelude", 
			"official-title-screen", 
			"ia-station-defence", 
		};

		public string[] allowedProductionCampaignFolders = {
			"official-prelude", 
			"official-story",
			"official-title-screen",
			"ia-station-defence",
			"official-sector-assault",
			"scenario-test",
		};
		
		private bool languageChoiceEnable = true;

		bool bootComplete = false;
		private bool demoMode = false;
		
		public void boot()
		{

			if (bootComplete == false)
			{
				demoMode = false;

				UnityEngine.Debug.Log("DUST FLEET");
				UnityEngine.Debug.Log("Version " + Application.version);
				UnityEngine.Debug.Log("Booting...");
				// Fixes number and date formatting on this thread, for example "." as the decimal
				// separator, whatever the system locale is.
				Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");

		
				// Runtime
				JALNERO.Core.Data.WeightClassData.init();
				JALNERO.Core.Data.PortSizeData.init();
				JALNERO.Core.Data.VeterancyData.init();
				JALNERO.Core.Data.TurretData.init();
				JALNERO.Core.Data.Ship.ShipData.init();
				JALNERO.Core.Data.WeaponData.init();
				JALNERO.Core.Data.ModuleData.init();
				JALNERO.Core.Data.SpaceData.init();
				JALNERO.Core.Data.CampaignPackage.init();
				JALNERO.Core.Data.LocationEffect.init();

				AITools.init();

				Inputs.InputInit.init();
				GBInputManager.init();
				
				// The options are created here; TitleMenu.Start later reads them to set the
				// volume.
				OptionsService optionsService = Service<OptionsService>.GetInstance();
				optionsService.systemOptions = new SystemOptions();
				optionsService.systemOptions.load();
				optionsService.systemOptions.activate(optionsService.getAudioMixer());

				Debug.Log("Boot complete. Have a nice day.");
				// Set only after every step has run, so if an init step throws, the next boot call
				// starts again from the top.
				bootComplete = true;
			}
		}

		public bool runAsDemo()
		{
			return demoMode;
		}
		
		public bool allowLanguageChoice()
		{
			return languageChoiceEnable;
		}
	}
}
