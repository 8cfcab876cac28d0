/*
 * Lists every command a mission script can issue, covering objectives, triggers, spawning,
 * messages, timers, wormholes, factions, standing orders, destruction and cutscenes. No member has
 * an explicit value, so each member's integer value follows its declaration order; adding a member
 * anywhere but the end shifts the integer value of every later member.
 */
namespace JALNERO.Core.DFScript.Missions
{
    public enum MissionCommand
    {
        ActivateObjective,
        DeactivateObjective,
        ActivateTrigger,
        DeactivateTrigger,
        AddToMustCompleteObjectives,
        RemoveFromMustCompleteObjectives,
        AddToMustNotFailObjectives,
        RemoveFromMustNotFailObjectives,
        SpawnItemGroup,
        SpawnItemGroupAtPosition,
        MissionMessageLegacy,
        MissionMessageLegacyCustom,
        MissionMessage,
        ActivateTimer,
        DeactivateTimer,
        CompleteObjective,
        FailObjective,
        UseWormhole,
        SetFaction,
        ForcePlayerArrival,
        StandingOrderAttack,
        StandingOrderCapture,
        StandingOrderGuard,
        DestroyItemGroup,
        PlaySimpleCutscene,
        PlayCutscene,
        ResetTimer
    }
}
