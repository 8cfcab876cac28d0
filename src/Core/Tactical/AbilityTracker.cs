/*
 * Tracks one module's ability through charge, activation delay and launch, timing charge and
 * activation with the map clock from MapClockService and keeping that state in the module's own
 * stored times and activating flag. A caller starts it with activate, which records the start
 * times. Update is then called repeatedly. Once the activation delay has passed, update charges
 * the owning faction and calls launch. It also pulses the ability's radius effect on nearby ships
 * while the ability's own effect is active on the carrier. Launch summons ships, applies buffs and
 * faction bonuses, swaps materials and plays pooled particle effects on chosen ship points.
 */
using System.Collections.Generic;
using UnityEngine;
using JALNERO.Core.Data.Ship;
using JALNERO.Core.Data;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Core.Tactical.Ship.AI;
using JALNERO.Core.GameState.Stock;
using static JALNERO.Core.Tactical.TacticalAI.Orders;
using JALNERO.Core.Starmap;
using JALNERO.Core.Events.Args;
using System;
using TMPro;
using JALNERO.Core.GameState;
using JALNERO.UI.Tactical.TacticalNotifications;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Common;
using JALNERO.Core.Events;
using System.Linq;

namespace JALNERO.Core.Tactical
{
    

    public class AbilityTracker
    {

        public AbilityData ability;
        /// <summary>
        /// Star system whose local wormhole summoned ships jump back through, and which they record
        /// as where they arrived from.
        /// </summary>
        public StarSystem location;
        /// <summary>
        /// Job handed over by activate; launch clones it as the first order of summoned ships, and
        /// it stays set for later launches.
        /// </summary>
        public JobQueueItem jobQueueItem;
        /// <summary>
        /// Only read back through isEnabled; nothing in this class changes it.
        /// </summary>
        public bool enabled = true;
        private Match match;
        public Sprite icon;
        MapClockService mapClockService;
        private ObjectPool oPool;
        private List<Transform> vfxSpawnPoints;
        /// <summary>
        /// Scratch references reused for each pooled effect in launch; they carry nothing from one
        /// call to the next.
        /// </summary>
        private ParticleSystem tempParticleVar;
        private ParticleSystem.MainModule tempParticleMainVar;
        private ParticleSystem.ShapeModule tempParticleShapeVar;
        private GameObject tempAbilityVfxVar;
        public ModuleStock moduleStock;
        /// <summary>
        /// Time.time of the last radius pulse, in Unity seconds rather than map time, so the pulse
        /// cadence follows Time.time while charge and activation follow the map clock.
        /// </summary>
        private float radiusEffectLastFired;
        /// <summary>
        /// Ships within the ability radius found by the latest pulse; replaced on every pulse.
        /// </summary>
        private List<ShipStock> foundNearbyShips;
        private bool applyEffect;


        public AbilityTracker(ModuleStock moduleWithability, StarSystem location)
        {
            this.location = location;
            this.moduleStock = moduleWithability;
            this.ability = moduleWithability.getGameData<ModuleData>().ability;
            this.icon = moduleWithability.getGameData<ModuleData>().icon;
            this.oPool = Service<ObjectPool>.GetInstance();
            this.match = Service<SupervisorService>.GetInstance().match;
            mapClockService = Service<MapClockService>.GetInstance();
            // Stored times later than the current map time would leave both percentages below zero
            // and isReady false until the clock caught up, so such a module has its timer reset.
            if ((moduleStock.activateTime > mapClockService.getMapTime()) || (moduleStock.chargeStartTime > mapClockService.getMapTime()))
            {
                moduleStock.resetAbilityTimer();
            }
        }

        /// <summary>
        /// Fraction of the charge elapsed, capped at 1 but not floored at 0. Example: chargeTime
        /// 10, chargeStartTime 100 and map time 104 give fullChargeTime 110 and 1 - (110 - 104) /
        /// 10 = 0.4; at map time 115 the formula gives 1.5, capped to 1.
        /// </summary>
        public float getChargePercentage()
        {
            float fullChargeTime = ability.chargeTime + moduleStock.chargeStartTime;
            return Mathf.Min(1f - (fullChargeTime - mapClockService.getMapTime()) / ability.chargeTime, 1f);
        }

        /// <summary>
        /// Same formula with initialiseDelay and activateTime: it reaches 1 once initialiseDelay
        /// has passed since activate, which is when update launches the ability.
        /// </summary>
        public float getActivatePercentage()
        {
            float fullActivateTime = ability.initialiseDelay + moduleStock.activateTime;
            return Mathf.Min(1f - (fullActivateTime - mapClockService.getMapTime()) / ability.initialiseDelay, 1f);
        }

        public bool isReady()
        {
            // Strict comparison, so exactly at chargeStartTime + chargeTime this still reports not
            // ready while getChargePercentage already reports 1.
            float fullChargeTime = ability.chargeTime + moduleStock.chargeStartTime;
            return fullChargeTime < mapClockService.getMapTime();
        }

        public bool isEnabled()
        {
            return enabled;
        }

        public bool isActivating()
        {
            return moduleStock.activating;
        }


        /// <summary>
        /// Activation and a fresh charge start at the same instant, so the next charge runs
        /// alongside the initialise delay rather than after the launch.
        /// </summary>
        public void activate(JobQueueItem newJob = null)
        {
            moduleStock.activateTime = mapClockService.getMapTime();
            moduleStock.activating = true;
            moduleStock.chargeStartTime = mapClockService.getMapTime();
// This is done so that the radius effect will activate as soon as the ability starts activating
            if (ability.radiusAbility != null)
            {
                // Example: with duration 5 the stored -5 passes the check in update as soon as
                // Time.time exceeds 0.
                radiusEffectLastFired = -ability.radiusAbility.duration;
            }
            if (newJob != null) 
            {
                this.jobQueueItem = newJob;
// Needed so the attackOrderControl thread sees that all the actions are performed. 
                newJob.actionTeam = new ActionTeam(null, null);
            }
        }

        /// <summary>
        /// The launch branch runs once per activation because it clears the activating flag; the
        /// radius branch runs at most once per radiusAbility.duration seconds of Time.time.
        /// </summary>
        public void update()
        {
            if (isActivating() && getActivatePercentage() >= 1)
            {
                Faction f = moduleStock.getAttachedShip().getFaction();
                // The activation cost is taken from the carrier's faction funds when the delay
                // completes, not when activate is called.
                match.state.factionStates.setFunds(f.factionId, match.state.factionStates.getFunds(f.factionId) - ability.activationCost);
                // The main ability always targets its own carrier ship.
                launch(ability, moduleStock.getAttachedShip());
                moduleStock.activating = false;
            } 

            // A pulse needs the ability's own effect active on the carrier, a radius ability, a
            // faction selection other than None and a full duration since the last pulse.
            if (ability.effect != null 
                    && moduleStock.getAttachedShip() != null
                    && moduleStock.getAttachedShip().GetSystems().effectActive(ability.effect)
                    && ability.radiusAbility != null 
                    && ability.radiusSelectFaction != AbilityData.RadiusSelectFaction.None
                    && radiusEffectLastFired < Time.time - ability.radiusAbility.duration
                )
            {
                // Ships within ability.radius of the carrier's position; the self cases below
                // decide what happens when the carrier is in this list.
                foundNearbyShips = JALNERO.Core.GameState.Stock.Item.Ship.Positioner.getAtPosition(moduleStock.getAttachedShip().position, ability.radius);
                for (int i = 0; i < foundNearbyShips.Count; i++)
                {
// The effect isnt active and is of a weight class that the ability can affect
                    applyEffect = false;
                    // An empty radiusSelectWeight list lets every weight class through, and a ship
                    // already under the radius effect is skipped, so launch is not repeated on it.
                    if (ability.radiusAbility.effect != null 
                            && !foundNearbyShips[i].GetSystems().effectActive(ability.radiusAbility.effect) 
                            && (ability.radiusSelectWeight.Count == 0 || ability.radiusSelectWeight.Contains(foundNearbyShips[i].getGameData<ShipData>().weightClass))
                        )
                    {
                        // All takes every qualifying ship including the carrier; the AndSelf
                        // options take the carrier in the next branch; Allies options take
                        // same-faction or allied ships, Enemies options take ships whose faction
                        // the carrier's faction lists as enemy. Plain Allies or Enemies never
                        // include the carrier, because the last branch excludes it.
                        if (ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.All)
                        {
                            applyEffect = true;
                        }
                        else if ((ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.AlliesAndSelf 
                                || ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.EnemiesAndSelf) && moduleStock.getAttachedShip() == foundNearbyShips[i]
                            )
                        {
                            applyEffect = true;
                        }
                        else if (moduleStock.getAttachedShip() != foundNearbyShips[i])
                        {
                            if ((ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.Allies || ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.AlliesAndSelf)
                                    && (moduleStock.getAttachedShip().getFaction() == foundNearbyShips[i].getFaction() 
                                        || moduleStock.getAttachedShip().getFaction().hasAlly(foundNearbyShips[i].getFaction().factionId)
                                    )
                                )
                            {
                                applyEffect = true;
                            }

                            if ((ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.Enemies || ability.radiusSelectFaction == AbilityData.RadiusSelectFaction.EnemiesAndSelf)
                                    && moduleStock.getAttachedShip().getFaction().hasEnemy(foundNearbyShips[i].getFaction().factionId)
                                )
                            {
                                applyEffect = true;
                            }
                        }

                        if (applyEffect)
                        {
                            launch(ability.radiusAbility, foundNearbyShips[i]);
                        }
                    }
                }
                // Set after the scan even when no ship qualified, so an empty pulse still waits a
                // full duration before the next one.
                radiusEffectLastFired = Time.time;
            }
            
        }

        /// <summary>
        /// Applies an ability to targetShip in four independent steps, each skipped when its data
        /// is empty: summoning ships, adding the effect and faction bonuses, applying a material
        /// and playing particle effects; the last two need the target ship to have ops.
        /// </summary>
        public void launch(AbilityData abilityToLaunch, ShipStock targetShip)
        {
            if (abilityToLaunch.spawnInfo.shipPresetData.shipPrefabName != "")
            {
// Make the squad of ships
                Squadron abilityShipsSquad = new Squadron();
                // One clone is made per launch, and the same instance is added as the first job of
                // every ship spawned in the loop below.
                JobQueueItem summonedShipJob = null;
                if (jobQueueItem != null)
                {
// The job queue item to be given to the summoned ship needs to be cloned since the player might want to use the ability repeatedly, however with the clone method
// Nested lists works, however not dictionary! Therefore the shipTarget dictionary does not get copied to the clone, therefore passed to the summoned, hence the hack!
// Also the targets do work for the summoned ship.
                    summonedShipJob = jobQueueItem.clone(false);
                }
                for (int i = 0; i < abilityToLaunch.spawnInfo.count; i++)
                {
                    // Each summoned ship uses the default loadout for the preset prefab and
                    // belongs to the local player's faction, whatever faction owns this module.
                    ShipStock abilityShip = new ShipStock(match.state.loadoutManager.GetDefaultLoadout(abilityToLaunch.spawnInfo.shipPresetData.shipPrefabName, match.state.factionStates.localPlayerFaction), match.state.factionStates.localPlayerFaction, match.state.getTacticalSystem(), match.state, "", false);
// Give the summoned ship the job queue item as its first job
                    if (summonedShipJob != null)
                    {
// Give the ship the job, which has been cloned.
                        abilityShip.firstJobs = new List<JobQueueItem>();
                        abilityShip.firstJobs.Add(summonedShipJob);
                        // A jump through the local wormhole of location is queued behind the
                        // cloned job; ships spawned while no job is held get neither order.
                        var jumpHomeJOb = new JobQueueItem(Ship.AI.Job.Jump, null, "");
                        jumpHomeJOb.setTargets(new List<GameObject>() { this.location.localWormhole });
                        jumpHomeJOb.setJumpDestination(location);
                        jumpHomeJOb.queueMethod = QueueMethod.Add;
                        abilityShip.firstJobs.Add(jumpHomeJOb);
                    }
                    abilityShipsSquad.addShip(abilityShip);
                    abilityShip.temporary = true;
                    abilityShip.arrivedFrom = location;
                    abilityShip.setFaction(match.state.factionStates.localPlayerFaction);
                    abilityShip.allowNewOrders = false;
                    abilityShip.spawnReason = ShipStock.SpawnReason.Ability;
                    if (abilityToLaunch.start == AbilityData.Start.Wormhole) 
                    {
                        // For Wormhole, the ship is queued to jump in from hyperspace rather than
                        // being placed in the scene directly.
                        abilityShip.jumpQueued = true;
                        abilityShip.setStatus(StockItemStatus.Hyperspace);
                        
                    }
                    else if (abilityToLaunch.start == AbilityData.Start.Target)
                    {
                        // Target start places ships at the carrier's position and rotation, not at
                        // targetShip's; any other start value leaves the ship unplaced in this
                        // method.
                        abilityShip.setPosition(moduleStock.getAttachedShip().position, moduleStock.getAttachedShip().rotation);
                        abilityShip.addToScene(SceneAddMethod.AtPosition);
                    }
                    if (abilityToLaunch.spawnModuleActivate != "" && abilityShip.ops != null)
                    {
                        // The spawn module is attached at slot 0 and its new tracker is activated
                        // at once without a job.
                        ModuleStock testModule = new ModuleStock(abilityToLaunch.spawnModuleActivate, abilityShip.getFaction(),  match.state);
                        abilityShip.attachItem(testModule, 0);
                        abilityShip.ops.abilityController.addAbilityTracker(testModule).activate();
                        Debug.Log("Activating on target");
                    }
                    
                }

                // No notification fires when spawnInfo.count is zero or less; the camera focuses
                // on the wormhole the first ship records as its origin.
                if (abilityShipsSquad.members.Count > 0)
                {
                    Service<GameEvents>.GetInstance().FireTacticalNotification(new TacticalNotificationData()
                    {
                        notificationType = TacticalNotificationManager.TacticalNotificationType.AbilityArrived,
                        notificationSubject = abilityShipsSquad.members[0],
                        itemName = moduleStock.getGameData<ModuleData>().getDisplayName(),
                        focusItem = abilityShipsSquad.members[0].arrivedFrom.localWormhole,
                        otherFocusItems = abilityShipsSquad.members,
                        useCamera = true,
                        instant = true
                    });
                }
            }
            if (abilityToLaunch.effect != null)
            {
                // The buff lasts abilityToLaunch.duration, and each bonus is added once per launch
                // to the target's faction, so a radius pulse reaching three ships of one faction
                // adds each bonus three times.
                targetShip.GetSystems().tacticalAddTempBuff(abilityToLaunch.effect, abilityToLaunch.duration);

                if (abilityToLaunch.effect.resourceBonus != 0)
                {
                    match.state.factionStates.setFunds(targetShip.getFaction().factionId, match.state.factionStates.getFunds(targetShip.getFaction().factionId) + abilityToLaunch.effect.resourceBonus, false);
                }
                if (abilityToLaunch.effect.researchBonus != 0)
                {
                    match.state.factionStates.setResearch(targetShip.getFaction().factionId, match.state.factionStates.getResearch(targetShip.getFaction().factionId) + abilityToLaunch.effect.researchBonus, false);
                }
                if (abilityToLaunch.effect.protomatterBonus != 0)
                {
                    match.state.factionStates.setProtomatter(targetShip.getFaction().factionId, match.state.factionStates.getProtomatter(targetShip.getFaction().factionId) + abilityToLaunch.effect.protomatterBonus, false);
                }
            }
            if (targetShip.ops != null)
            {
// Material comes from the ability now since it isnt always the case that the ability should change the material of the ship
                if (abilityToLaunch.applyMaterial != null)
                {
                    targetShip.ops.surface.addTempMaterialRenderCommand(abilityToLaunch.applyMaterial, abilityToLaunch.duration);
                }

                if (abilityToLaunch.vfx != "")
                {
                    // The list is reused across calls and cleared first, so points from an earlier
                    // launch never get a second effect.
                    if (vfxSpawnPoints == null)
                    {
                        vfxSpawnPoints = new List<Transform>();
                    }
                    else
                    {
                        vfxSpawnPoints.Clear();
                    }
                    // Hull and Center both use the ship's root transform and differ only in the
                    // emitter shape set below; any other location adds no points and so plays
                    // nothing.
                    switch (abilityToLaunch.vfxLocation)
                    {
                        case AbilityData.VFXLocation.EnginePoints:
                            for (int l = 0; l < targetShip.ops.engineBillboards.Length; l++)
                            {
                                vfxSpawnPoints.Add(targetShip.ops.engineBillboards[l].transform.parent);
                            }
                            break;
                        case AbilityData.VFXLocation.FirePoints:
                            for (int l = 0; l < targetShip.ops.turretControllers.Length; l++)
                            {
                                // Every fire point of every turret gets its own effect instance.
                                vfxSpawnPoints.AddRange(targetShip.ops.turretControllers[l].getGunner().firePoints);
                            }
                            break;
                        case AbilityData.VFXLocation.Hull:
                            vfxSpawnPoints.Add(targetShip.ops.myTransform);
                            break;
                        case AbilityData.VFXLocation.Center:
                            vfxSpawnPoints.Add(targetShip.ops.myTransform);
                            break;
                        case AbilityData.VFXLocation.Turrets:
                            for (int l = 0; l < targetShip.ops.turretControllers.Length; l++)
                            {
                                vfxSpawnPoints.Add(targetShip.ops.turretControllers[l].getGameObject().transform);
                            }
                            break;
                        default:
                            break;
                    }
                    for (int l = 0; l < vfxSpawnPoints.Count; l++)
                    {
                        tempAbilityVfxVar = oPool.get(abilityToLaunch.vfx, Vector3.zero, Quaternion.identity);
                        // Passing false keeps the pooled object's local position at zero under the
                        // new parent, so it sits exactly on the spawn point.
                        tempAbilityVfxVar.transform.SetParent(vfxSpawnPoints[l], false);
                        tempParticleVar = tempAbilityVfxVar.GetComponent<ParticleSystem>();
                        // The system is stopped before its main module is edited because Unity
                        // does not allow changing duration while it is playing.
                        tempParticleVar.Stop();
                        tempParticleMainVar = tempParticleVar.main;
                        tempParticleMainVar.loop = false;
                        tempParticleMainVar.duration = abilityToLaunch.fxDuration;
                        // With Destroy as stop action, Unity destroys the object when the
                        // non-looping system finishes instead of leaving it for reuse.
                        tempParticleMainVar.stopAction = ParticleSystemStopAction.Destroy;
                        tempParticleShapeVar = tempParticleVar.shape;
                        if (abilityToLaunch.vfxLocation == AbilityData.VFXLocation.Hull)
                        {
                            // Hull particles are emitted from the surface of the ship model's mesh
                            // renderer.
                            tempParticleShapeVar.shapeType = ParticleSystemShapeType.MeshRenderer;
                            tempParticleShapeVar.meshRenderer = targetShip.ops.unitPrefabInfo.shipModel.GetComponent<MeshRenderer>();
                        }
                        // A radius of zero keeps the prefab's own shape radius.
                        if (abilityToLaunch.radius != 0f)
                        {
                            tempParticleShapeVar.radius = abilityToLaunch.radius;
                        }
                        tempParticleVar.Play();
                    }
                }
            }
        }
    }
}
