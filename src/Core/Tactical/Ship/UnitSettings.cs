/*
 * Holds per-unit inspector settings for debug output, scenario faction, loadout and XP overrides,
 * animation overrides, hangar launch mode and module and turret name lists.
 * setAnimationOverrideAtStart makes sure an AnimationOverrides component exists, adds an Animator
 * and sets the start flag. getAnimationOverridesObject only looks the component up and never adds
 * one.
 */
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    public class UnitSettings : MonoBehaviour {
	
	public enum LoadoutMode
	{
		Default,
		UseInspector,
		UseInspectorAsOverlay
	}
	
#pragma warning disable 0414
	[Header("Debug Settings")]
	public bool debugOutput;
	[Header("Scenario Settings")]
	public bool useInspectorFaction;
	public int overrideFactionId;
	public LoadoutMode loadoutMode;
	public bool useInspectorXp;
	public float startingXp;
#pragma warning disable 0414
	[Header("Animation Settings")]
	public bool startWithAnimationOverrides;
	AnimationOverrides animationOverrides;
	public void setAnimationOverrideAtStart()
    {
		animationOverrides = gameObject.GetComponent<AnimationOverrides>();
		if(animationOverrides == null)
        {
			animationOverrides = gameObject.AddComponent<AnimationOverrides>();
		}
		gameObject.AddComponent<Animator>();
		startWithAnimationOverrides = true;
	}
	public AnimationOverrides getAnimationOverridesObject()
    {
		// Returns null when no AnimationOverrides component is on the object.
		if(animationOverrides == null)
        {
			animationOverrides = gameObject.GetComponent<AnimationOverrides>();
		}
		return animationOverrides;
	}
#pragma warning restore 0414

	public JALNERO.Core.DFScript.Missions.HangarLaunchMode hangarLaunchMode = JALNERO.Core.DFScript.Missions.HangarLaunchMode.Hold;

	public string[] modules = new string[0];
    public string[] turrets = new string[0];
}
}
