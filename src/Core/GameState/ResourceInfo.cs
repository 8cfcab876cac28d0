namespace JALNERO.Core.GameState
{
	using UnityEngine;
	using UnityEngine.Localization;
	using UnityEngine.Localization.Settings;
	using JALNERO.Core.Data;
	using UnityEngine.Events;


	//This class stores resource amounts split into ships, stations and locations, with their total
	public class ResourceInfo
	{
		public int ships;
		public int stations;
		public int locations;
		public int total;
	}
}
