/*
 * Holds a map view's X and Y position as a small GameData object.
 */
namespace JALNERO.Core.GameState
{
	using UnityEngine;
	using UnityEngine.Localization;
	using UnityEngine.Localization.Settings;
	using JALNERO.Core.Data;
	using UnityEngine.Events;

	public class MiscGameStateData: GameData
	{
		public float mapViewX;
		public float mapViewY;
	}
}
