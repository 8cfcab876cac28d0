/*
 * Acts as a central hub of named game events. A caller invokes a public Fire method, which packs
 * its arguments into a new event-args object and passes it to a protected virtual On method. That
 * On method raises the matching event, with this instance as sender, only when at least one
 * handler is subscribed. Handlers run synchronously, in subscription order, on the caller's
 * thread, and all of them receive the same args instance. The class declares no fields beyond the
 * delegate behind each event and imposes no order between events, so any sequencing between them
 * rests with the callers.
 */
using System;
using System.Collections.Generic;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.Core.DFScript.Missions.Conditions;
using JALNERO.Core.Data.DFScript;
using UnityEngine.Timeline;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;
using JALNERO.Core.GameState.Stock;
using JALNERO.UI.Tactical.TacticalNotifications;
using JALNERO.Tactical.UI.Modals;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.Core.Starmap;
using JALNERO.Core.Data;
using JALNERO.Core.GameState.Stock.Interfaces;
using JALNERO.Core.Campaign.Notifications;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Tactical.Ship.AI;
using UnityEngine.EventSystems;
using JALNERO.Core.Data.Ship;
using static JALNERO.Core.Data.GameState.StateData;

namespace JALNERO.Core.Events
{
    /// <summary>
    /// This class is functions as an advanced event management system, allowing quick event distribution and new event registration.
    /// Some events should be treated as permanent, and not removed or changed without a good reason, such as Turn, TurnComplete, TacticalReady, and ShipSelect.
    /// </summary>
    public class GameEvents : Service<GameEvents>
    {
        /// <summary>
        /// Raised for a campaign condition's state change. The only payload is the condition object
        /// itself, so handlers read whatever new state they need from that object rather than from
        /// the args.
        /// </summary>
        public event EventHandler<CampaignConditionArgs> CampaignConditionStateChange;
        public void FireCampaignConditionStateChange(ICampaignCondition campaignCondition)
        {
            // Every Fire method builds a new args object per call, so handlers never see values
            // left over from an earlier firing. All handlers of one firing share this instance,
            // though, so a change one handler makes to it is visible to the handlers that run
            // after it.
            CampaignConditionArgs e = new CampaignConditionArgs();
            e.campaignCondition = campaignCondition;
            OnCampaignConditionStateChange(e);
        }

        /// <summary>
        /// Every On method in this class follows this shape. A null delegate means nobody has
        /// subscribed, and invoking it would throw a NullReferenceException, so the check skips the
        /// call. When handlers exist, they run one after another. An exception thrown by any of
        /// them propagates back through the Fire call and stops the remaining handlers from
        /// running. Being protected virtual, a subclass can override it to intercept, alter or drop
        /// the event.
        /// </summary>
        protected virtual void OnCampaignConditionStateChange(CampaignConditionArgs e)
        {
            if (CampaignConditionStateChange != null)
            {
                CampaignConditionStateChange(this,e);
            }
        }

        /// <summary>
        /// The parameter type is spelled out in full. Inside JALNERO.Core, the bare name Campaign
        /// would first resolve to the JALNERO.Core.Campaign namespace used above, not to this
        /// class.
        /// </summary>
        public event EventHandler<CampaignArgs> CampaignStateChange;
        public void FireCampaignStateChange(JALNERO.Core.DFScript.Campaigns.Campaign campaign)
        {
            CampaignArgs e = new CampaignArgs();
            e.campaign = campaign;
            OnCampaignStateChange(e);
        }

        /// <summary>
        /// Handlers receive only the campaign, so anything they need about its new state must be
        /// read from that object.
        /// </summary>
        protected virtual void OnCampaignStateChange(CampaignArgs e)
        {
            if (CampaignStateChange != null)
            {
                CampaignStateChange(this, e);
            }
        }

        /// <summary>
        /// Delivers a finished battle report to subscribers. The report object is passed by
        /// reference, so a handler that edits it changes the same report every other holder of it
        /// sees.
        /// </summary>
        public event EventHandler<PostMissionArgs> PostMissionReportAvailable;
        public void FirePostMissionReportAvailable(JALNERO.UI.CampaignManager.BattleReport br)
        {
            PostMissionArgs e = new PostMissionArgs();
            e.battleReport = br;
            OnPostMissionReportAvailable(e);
        }

        protected virtual void OnPostMissionReportAvailable(PostMissionArgs e)
        {
            if (PostMissionReportAvailable != null)
            {
                PostMissionReportAvailable(this, e);
            }
        }

        /// <summary>
        /// Shares MissionConditionArgs with MissionConditionProgressChange below but has its own
        /// subscriber list. A handler attached here is not called for progress updates, and the
        /// reverse is also true.
        /// </summary>
        public event EventHandler<MissionConditionArgs> MissionConditionStateChange;
        public void FireMissionConditionStateChange(IMissionCondition missionCondition)
        {
            MissionConditionArgs e = new MissionConditionArgs();
            e.missionCondition = missionCondition;
            OnMissionConditionStateChange(e);
        }

        protected virtual void OnMissionConditionStateChange(MissionConditionArgs e)
        {
            if (MissionConditionStateChange != null)
            {
                MissionConditionStateChange(this, e);
            }
        }

        /// <summary>
        /// Separate from the state-change event above, though built the same way. Subscribe to both
        /// when a listener must react to progress ticks as well as state transitions of the same
        /// condition.
        /// </summary>
        public event EventHandler<MissionConditionArgs> MissionConditionProgressChange;
        public void FireMissionConditionProgressChange(IMissionCondition missionCondition)
        {
            MissionConditionArgs e = new MissionConditionArgs();
            e.missionCondition = missionCondition;
            OnMissionConditionProgressChange(e);
        }

        protected virtual void OnMissionConditionProgressChange(MissionConditionArgs e)
        {
            if (MissionConditionProgressChange != null)
            {
                MissionConditionProgressChange(this, e);
            }
        }

        /// <summary>
        /// Carries just the mission. Handlers read its current state from the mission object after
        /// the change has been made by the caller.
        /// </summary>
        public event EventHandler<MissionArgs> MissionStateChange;
        public void FireMissionStateChange(Mission mission)
        {
            MissionArgs e = new MissionArgs();
            e.mission = mission;
            OnMissionStateChange(e);
        }

        protected virtual void OnMissionStateChange(MissionArgs e)
        {
            if (MissionStateChange != null)
            {
                MissionStateChange(this, e);
            }
        }

        /// <summary>
        /// Pairs the mission with the script command data that produced the message, so a handler
        /// can read the message contents from the command and know which mission issued it.
        /// </summary>
        public event EventHandler<MissionMessageArgs> MissionMessage;
        public void FireMissionMessage(Mission mission, DFScriptController.CommandData cm)
        {
            MissionMessageArgs e = new MissionMessageArgs();
            e.missionMessageData = cm;
            e.mission = mission;
            OnMissionMessage(e);
        }

        protected virtual void OnMissionMessage(MissionMessageArgs e)
        {
            if (MissionMessage != null)
            {
                MissionMessage(this, e);
            }
        }

        /// <summary>
        /// Both parameters are optional. A call with no arguments raises the event with an empty
        /// source string and a null clip, so handlers must cope with a missing AudioClip.
        /// </summary>
        public event EventHandler<MessageAudioArgs> MissionMessageAudio;
        public void FireMissionMessageAudio(string sourceInfo = "", AudioClip audioFile = null)
        {
            MessageAudioArgs e = new MessageAudioArgs();
            e.sourceInfo = sourceInfo;
            e.audioFile = audioFile;
            OnMissionMessageAudio(e);
        }

        protected virtual void OnMissionMessageAudio(MessageAudioArgs e)
        {
            if (MissionMessageAudio != null)
            {
                MissionMessageAudio(this, e);
            }
        }

        /// <summary>
        /// Activation, deactivation and finish below are three independent events that all carry a
        /// MissionTimerArgs. Which one fires tells the handler what happened to the timer, since
        /// the args hold only the timer itself.
        /// </summary>
        public event EventHandler<MissionTimerArgs> MissionTimerActivate;
        public void FireMissionTimerActivate(MissionTimer missionTimer)
        {
            MissionTimerArgs e = new MissionTimerArgs();
            e.missionTimer = missionTimer;
            OnMissionTimerActivate(e);
        }

        protected virtual void OnMissionTimerActivate(MissionTimerArgs e)
        {
            if (MissionTimerActivate != null)
            {
                MissionTimerActivate(this, e);
            }
        }

        /// <summary>
        /// Deactivation is its own event, distinct from finishing. A handler that needs both
        /// outcomes has to subscribe to both.
        /// </summary>
        public event EventHandler<MissionTimerArgs> MissionTimerDeactivate;
        public void FireMissionTimerDeactivate(MissionTimer missionTimer)
        {
            MissionTimerArgs e = new MissionTimerArgs();
            e.missionTimer = missionTimer;
            OnMissionTimerDeactivate(e);
        }

        protected virtual void OnMissionTimerDeactivate(MissionTimerArgs e)
        {
            if (MissionTimerDeactivate != null)
            {
                MissionTimerDeactivate(this, e);
            }
        }

        /// <summary>
        /// Carries only the timer. Any elapsed time or result must be read from the timer object.
        /// </summary>
        public event EventHandler<MissionTimerArgs> MissionTimerFinish;
        public void FireMissionTimerFinish(MissionTimer missionTimer)
        {
            MissionTimerArgs e = new MissionTimerArgs();
            e.missionTimer = missionTimer;
            OnMissionTimerFinish(e);
        }

        protected virtual void OnMissionTimerFinish(MissionTimerArgs e)
        {
            if (MissionTimerFinish != null)
            {
                MissionTimerFinish(this, e);
            }
        }

        /// <summary>
        /// Uses the same CutsceneArgs type as the richer CutsceneCommand but a separate event. Only
        /// the cutscene, parent object and the two flags are filled. The animation track fields
        /// keep whatever default the args type gives them.
        /// </summary>
        public event EventHandler<CutsceneArgs> SimpleCutsceneCommand;
        public void FireSimpleCutsceneCommand(TimelineAsset cutscene, GameObject parent, bool parentForWholeScene, bool skipTime)
        {
            CutsceneArgs e = new CutsceneArgs();
            e.cutscene = cutscene;
            e.parent = parent;
            e.parentForWholeScene = parentForWholeScene;
            e.skipTime = skipTime;
            // The explicit this. qualifier here and in later Fire methods has no effect on
            // behaviour. It refers to the same instance as the unqualified calls above.
            this.OnSimpleCutsceneCommand(e);
        }

        protected virtual void OnSimpleCutsceneCommand(CutsceneArgs e)
        {
            if (this.SimpleCutsceneCommand != null)
            {
                SimpleCutsceneCommand(this, e);
            }
        }

        /// <summary>
        /// Two overloads raise this one event. The first passes track items keyed by string, each
        /// with a list of ShipStock. The second passes a flat list of Unity objects to bind. Each
        /// overload fills only its own field, so handlers should check which of animationTrackItems
        /// or animationTrackBindings is set.
        /// </summary>
        public event EventHandler<CutsceneArgs> CutsceneCommand;
        public void FireCutsceneCommand(TimelineAsset cutscene, bool skipTime, Dictionary<string, List<ShipStock>> animationTrackItems)
        {
            CutsceneArgs e = new CutsceneArgs();
            e.cutscene = cutscene;
            e.skipTime = skipTime;
            e.animationTrackItems = animationTrackItems;
            this.OnCutsceneCommand(e);
        }

        /// <summary>
        /// Leaves animationTrackItems unassigned. A handler that reads the dictionary form must
        /// therefore handle it being absent when this overload was used.
        /// </summary>
        public void FireCutsceneCommand(TimelineAsset cutscene, bool skipTime, List<UnityEngine.Object> playableBindings)
        {
            CutsceneArgs e = new CutsceneArgs();
            e.cutscene = cutscene;
            e.skipTime = skipTime;
            e.animationTrackBindings = playableBindings;
            this.OnCutsceneCommand(e);
        }


        protected virtual void OnCutsceneCommand(CutsceneArgs e)
        {
            if (this.CutsceneCommand != null)
            {
                CutsceneCommand(this, e);
            }
        }

        /// <summary>
        /// Reports how much playback time was left when the cutscene stopped, together with the
        /// skip flag. For example, a 30 second timeline ended after 12 seconds would be reported as
        /// 18 remaining if the caller computed it that way. The cutscene asset itself is not set
        /// here.
        /// </summary>
        public event EventHandler<CutsceneArgs> CutsceneEnded;
        public void FireCutsceneEnded(double secondsRemaining, bool skipTime)
        {
            CutsceneArgs e = new CutsceneArgs();
            e.secondsRemaining = secondsRemaining;
            e.skipTime = skipTime;
            this.OnCutsceneEnded(e);
        }

        protected virtual void OnCutsceneEnded(CutsceneArgs e)
        {
            if (this.CutsceneEnded != null)
            {
                CutsceneEnded(this, e);
            }
        }

        /// <summary>
        /// Carries an empty GameEventArgs. The event's identity is the whole message, and no
        /// cutscene reference travels with it.
        /// </summary>
        public event EventHandler<GameEventArgs> CutsceneSkip;
        public void FireCutsceneSkip()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnCutsceneSkip(e);
        }

        protected virtual void OnCutsceneSkip(GameEventArgs e)
        {
            if (this.CutsceneSkip != null)
            {
                CutsceneSkip(this, e);
            }
        }

        /// <summary>
        /// The ops list is stored by reference rather than copied. Handlers and the caller share
        /// one list, so changes by either side after firing are visible to the other.
        /// </summary>
        public event EventHandler<GameEventArgsCamera> CameraAction;
        public void FireCameraAction(List<OperationsControl> ops, CameraActionType actionType)
        {
            GameEventArgsCamera e = new GameEventArgsCamera();
            e.ops = ops;
            e.actionType = actionType;
            this.OnCameraAction(e);
        }

        protected virtual void OnCameraAction(GameEventArgsCamera e)
        {
            if (this.CameraAction != null)
            {
                CameraAction(this, e);
            }
        }

        /// <summary>
        /// The ship arrives in the source field of GameEventArgsOps. The ops list field of the same
        /// args type stays unset for this event and the related ship events below.
        /// </summary>
        public event EventHandler<GameEventArgsOps> NewShip;
        public void FireNewShip(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnNewShip(e);
        }

        protected virtual void OnNewShip(GameEventArgsOps e)
        {
            if (this.NewShip != null)
            {
                NewShip(this, e);
            }
        }
        /// <summary>
        /// Same payload shape as NewShip. Only the subscriber list differs, letting listeners react
        /// to a ship leaving without receiving arrivals.
        /// </summary>
        public event EventHandler<GameEventArgsOps> ShipLeave;
        public void FireShipLeave(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnShipLeave(e);
        }

        protected virtual void OnShipLeave(GameEventArgsOps e)
        {
            if (this.ShipLeave != null)
            {
                ShipLeave(this, e);
            }
        }

        /// <summary>
        /// Carries the destroyed ship's OperationsControl in source. The object reaches handlers by
        /// reference, as the caller passed it.
        /// </summary>
        public event EventHandler<GameEventArgsOps> ShipDestroyed;
        public void FireShipDestroyed(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnShipDestroyed(e);
        }

        protected virtual void OnShipDestroyed(GameEventArgsOps e)
        {
            if (this.ShipDestroyed != null)
            {
                ShipDestroyed(this, e);
            }
        }

        /// <summary>
        /// Uses the ship-level OperationsControl as its payload, not a turret object. Handlers get
        /// the owning ship in source and must find the turret detail elsewhere.
        /// </summary>
        public event EventHandler<GameEventArgsOps> TurretDestroyed;
        public void FireTurretDestroyed(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnTurretDestroyed(e);
        }

        protected virtual void OnTurretDestroyed(GameEventArgsOps e)
        {
            if (this.TurretDestroyed != null)
            {
                TurretDestroyed(this, e);
            }
        }

        /// <summary>
        /// The captured flag separates a capture from any other faction change. For example,
        /// FireShipChangeFaction(ops, true) reaches handlers with captured set to true, while
        /// passing false reports a change that was not a capture.
        /// </summary>
        public event EventHandler<GameEventArgsChangeFaction> ShipChangeFaction;
        public void FireShipChangeFaction(OperationsControl ops, bool isCapture)
        {
            GameEventArgsChangeFaction e = new GameEventArgsChangeFaction();
            e.ops = ops;
            e.captured = isCapture;
            this.OnShipChangeFaction(e);
        }

        protected virtual void OnShipChangeFaction(GameEventArgsChangeFaction e)
        {
            if (this.ShipChangeFaction != null)
            {
                ShipChangeFaction(this, e);
            }
        }

        /// <summary>
        /// The request and the post below are separate events carrying the same ShipStock in
        /// source. Nothing here enforces that a post follows a request; that ordering is left to
        /// callers.
        /// </summary>
        public event EventHandler<GameEventArgsShipStock> DeployQueueAddRequest;
        public void FireDeployQueueAddRequest(ShipStock ss)
        {
            GameEventArgsShipStock e = new GameEventArgsShipStock();
            e.source = ss;
            this.OnDeployQueueAddRequest(e);
        }

        protected virtual void OnDeployQueueAddRequest(GameEventArgsShipStock e)
        {
            if (this.DeployQueueAddRequest != null)
            {
                DeployQueueAddRequest(this, e);
            }
        }

        /// <summary>
        /// Raised independently of the request event above. Subscribers interested in both moments
        /// attach to each one.
        /// </summary>
        public event EventHandler<GameEventArgsShipStock> DeployQueueAddPost;
        public void FireDeployQueueAddPost(ShipStock ss)
        {
            GameEventArgsShipStock e = new GameEventArgsShipStock();
            e.source = ss;
            this.OnDeployQueueAddPost(e);
        }

        protected virtual void OnDeployQueueAddPost(GameEventArgsShipStock e)
        {
            if (this.DeployQueueAddPost != null)
            {
                DeployQueueAddPost(this, e);
            }
        }

        /// <summary>
        /// Launch start and launch complete are distinct events with identical payloads. Handlers
        /// distinguish the phase only by which event called them.
        /// </summary>
        public event EventHandler<GameEventArgsOps> LaunchStart;
        public void FireLaunchStart(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnLaunchStart(e);
        }

        protected virtual void OnLaunchStart(GameEventArgsOps e)
        {
            if (this.LaunchStart != null)
            {
                LaunchStart(this, e);
            }
        }

        /// <summary>
        /// Carries the launched ship's OperationsControl in source, as LaunchStart does.
        /// </summary>
        public event EventHandler<GameEventArgsOps> LaunchComplete;
        public void FireLaunchComplete(OperationsControl ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.source = ops;
            this.OnLaunchComplete(e);
        }

        protected virtual void OnLaunchComplete(GameEventArgsOps e)
        {
            if (this.LaunchComplete != null)
            {
                LaunchComplete(this, e);
            }
        }

        /// <summary>
        /// Sends no payload. Handlers have to query the current selection themselves, because the
        /// args do not say what was selected.
        /// </summary>
        public event EventHandler<GameEventArgs> SelectionChange;
        public void FireSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnSelectionChange(e);
        }

        protected virtual void OnSelectionChange(GameEventArgs e)
        {
            if (this.SelectionChange != null)
            {
                SelectionChange(this, e);
            }
        }

        /// <summary>
        /// Like the other selection-change events in this group, it carries an empty GameEventArgs.
        /// It serves purely as a signal to re-read the relevant selection.
        /// </summary>
        public event EventHandler<GameEventArgs> FittingShipSelectionChange;
        public void FireFittingShipSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnFittingShipSelectionChange(e);
        }

        protected virtual void OnFittingShipSelectionChange(GameEventArgs e)
        {
            if (this.FittingShipSelectionChange != null)
            {
                FittingShipSelectionChange(this, e);
            }
        }

        /// <summary>
        /// Separate from the fitting selection event above, so shipyard listeners are not woken by
        /// fitting-screen selection changes.
        /// </summary>
        public event EventHandler<GameEventArgs> ShipyardShipSelectionChange;
        public void FireShipyardShipSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnShipyardShipSelectionChange(e);
        }

        protected virtual void OnShipyardShipSelectionChange(GameEventArgs e)
        {
            if (this.ShipyardShipSelectionChange != null)
            {
                ShipyardShipSelectionChange(this, e);
            }
        }

        /// <summary>
        /// Payload-free signal with its own subscriber list. No system or ship reference is
        /// attached.
        /// </summary>
        public event EventHandler<GameEventArgs> ManagerFittingSystemSelectionChange;
        public void FireManagerFittingSystemSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnManagerFittingSystemSelectionChange(e);
        }

        protected virtual void OnManagerFittingSystemSelectionChange(GameEventArgs e)
        {
            if (this.ManagerFittingSystemSelectionChange != null)
            {
                ManagerFittingSystemSelectionChange(this, e);
            }
        }

        /// <summary>
        /// Payload-free. Whatever port is now selected must be looked up by the handler.
        /// </summary>
        public event EventHandler<GameEventArgs> FittingPortSelectionChange;
        public void FireFittingPortSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnFittingPortSelectionChange(e);
        }

        protected virtual void OnFittingPortSelectionChange(GameEventArgs e)
        {
            if (this.FittingPortSelectionChange != null)
            {
                FittingPortSelectionChange(this, e);
            }
        }

        /// <summary>
        /// Payload-free, like the port selection event above.
        /// </summary>
        public event EventHandler<GameEventArgs> FittingTurretSelectionChange;
        public void FireFittingTurretSelectionChange()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnFittingTurretSelectionChange(e);
        }

        protected virtual void OnFittingTurretSelectionChange(GameEventArgs e)
        {
            if (this.FittingTurretSelectionChange != null)
            {
                FittingTurretSelectionChange(this, e);
            }
        }

        /// <summary>
        /// Reuses the base GameEventArgs and fills only its ss field with the ship being fitted.
        /// Other fields such as faction keep their defaults.
        /// </summary>
        public event EventHandler<GameEventArgs> PortFitting;
        public void FirePortFitting(ShipStock ss)
        {
            GameEventArgs e = new GameEventArgs();
            e.ss = ss;
            this.OnPortFitting(e);
        }

        protected virtual void OnPortFitting(GameEventArgs e)
        {
            if (this.PortFitting != null)
            {
                PortFitting(this, e);
            }
        }

        /// <summary>
        /// Same payload as PortFitting but a separate event. Station port fitting and ordinary port
        /// fitting reach different subscriber lists.
        /// </summary>
        public event EventHandler<GameEventArgs> StationPortFitting;
        public void FireStationPortFitting(ShipStock ss)
        {
            GameEventArgs e = new GameEventArgs();
            e.ss = ss;
            this.OnStationPortFitting(e);
        }

        protected virtual void OnStationPortFitting(GameEventArgs e)
        {
            if (this.StationPortFitting != null)
            {
                StationPortFitting(this, e);
            }
        }

        /// <summary>
        /// Carries the new ship's stock entry in ss. The OperationsControl based NewShip event
        /// above is a different event with a different payload.
        /// </summary>
        public event EventHandler<GameEventArgs> StarmapNewShip;
        public void FireStarmapNewShip(ShipStock ss)
        {
            GameEventArgs e = new GameEventArgs();
            e.ss = ss;
            this.OnStarmapNewShip(e);
        }

        protected virtual void OnStarmapNewShip(GameEventArgs e)
        {
            if (this.StarmapNewShip != null)
            {
                StarmapNewShip(this, e);
            }
        }

        /// <summary>
        /// Passes the ship stock in ss, like the other fitting events that take a ShipStock.
        /// </summary>
        public event EventHandler<GameEventArgs> HangarFitting;
        public void FireHangarFitting(ShipStock ss)
        {
            GameEventArgs e = new GameEventArgs();
            e.ss = ss;
            this.OnHangarFitting(e);
        }

        protected virtual void OnHangarFitting(GameEventArgs e)
        {
            if (this.HangarFitting != null)
            {
                HangarFitting(this, e);
            }
        }

        /// <summary>
        /// No payload. It tells listeners to rebuild the command palette from current state.
        /// </summary>
        public event EventHandler<GameEventArgs> CommandPaletteUpdate;
        public void FireCommandPaletteUpdate()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnCommandPaletteUpdate(e);
        }

        protected virtual void OnCommandPaletteUpdate(GameEventArgs e)
        {
            if (this.CommandPaletteUpdate != null)
            {
                CommandPaletteUpdate(this, e);
            }
        }
        /// <summary>
        /// Neither mouse event says which ship was entered or left. Handlers must work that out
        /// from their own state.
        /// </summary>
        public event EventHandler<GameEventArgs> MouseEnterShip;
        public void FireMouseEnterShip()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnMouseEnterShip(e);
        }

        protected virtual void OnMouseEnterShip(GameEventArgs e)
        {
            if (this.MouseEnterShip != null)
            {
                MouseEnterShip(this, e);
            }
        }

        /// <summary>
        /// Paired with MouseEnterShip but with a separate subscriber list.
        /// </summary>
        public event EventHandler<GameEventArgs> MouseExitShip;
        public void FireMouseExitShip()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnMouseExitShip(e);
        }

        protected virtual void OnMouseExitShip(GameEventArgs e)
        {
            if (this.MouseExitShip != null)
            {
                MouseExitShip(this, e);
            }
        }

        /// <summary>
        /// Unlike the other list-carrying events, the list is copied first. Handlers get a
        /// snapshot. For example, if the caller passes three ops and clears its list after the
        /// call, opsList still holds those three, and handlers that add or remove entries leave the
        /// caller's list untouched.
        /// </summary>
        public event EventHandler<GameEventArgsOpsList> OrderProcessed;
        public void FireOrderProcessed(List<OperationsControl> ops)
        {
            GameEventArgsOpsList e = new GameEventArgsOpsList();
            // The copy is shallow. The OperationsControl objects themselves are still shared with
            // the caller.
            e.opsList = new List<OperationsControl>(ops);
            this.OnOrderProcessed(e);
        }

        protected virtual void OnOrderProcessed(GameEventArgsOpsList e)
        {
            if (this.OrderProcessed != null)
            {
                OrderProcessed(this, e);
            }
        }

        /// <summary>
        /// Carries the newly created job queue item. The same args type is used by GoalsAssigned
        /// below, so the event identity tells handlers which stage the item is at.
        /// </summary>
        public event EventHandler<GameEventArgsJobQueueItem> NewOrder;
        public void FireNewOrder(JobQueueItem newJob)
        {
            GameEventArgsJobQueueItem e = new GameEventArgsJobQueueItem();
            e.jobQueueItem = newJob;
            this.OnNewOrder(e);
        }

        protected virtual void OnNewOrder(GameEventArgsJobQueueItem e)
        {
            if (this.NewOrder != null)
            {
                NewOrder(this, e);
            }
        }

        /// <summary>
        /// The label string is stored in val. Handlers compare it to decide which toggle changed.
        /// </summary>
        public event EventHandler<GameEventArgsString> Toggle;
        public void FireToggle(string label)
        {
            GameEventArgsString e = new GameEventArgsString();
            e.val = label;
            OnToggle(e);
        }

        protected virtual void OnToggle(GameEventArgsString e)
        {
            if (Toggle != null)
            {
                Toggle(this, e);
            }
        }

        /// <summary>
        /// Arrival and leaving below share GameEventStarmapTravelArgs with fleet, departure and
        /// arrival systems all set. Handlers see the full route whichever end of the trip they are
        /// told about.
        /// </summary>
        public event EventHandler<GameEventStarmapTravelArgs> StarmapArrive;
        public void FireStarmapArrive(StarFleet f, StarSystem depart, StarSystem arrive)
        {
            GameEventStarmapTravelArgs e = new GameEventStarmapTravelArgs();
            e.fleet = f;
            e.depart = depart;
            e.arrive = arrive;
            this.OnStarmapArrive(e);
        }

        protected virtual void OnStarmapArrive(GameEventStarmapTravelArgs e)
        {
            if (this.StarmapArrive != null)
            {
                StarmapArrive(this, e);
            }
        }

        /// <summary>
        /// Receives the same three values as StarmapArrive. Only the event identity says the fleet
        /// is leaving rather than arriving.
        /// </summary>
        public event EventHandler<GameEventStarmapTravelArgs> StarmapLeave;
        public void FireStarmapLeave(StarFleet f, StarSystem depart, StarSystem arrive)
        {
            GameEventStarmapTravelArgs e = new GameEventStarmapTravelArgs();
            e.fleet = f;
            e.depart = depart;
            e.arrive = arrive;
            this.OnStarmapLeave(e);
        }

        protected virtual void OnStarmapLeave(GameEventStarmapTravelArgs e)
        {
            if (this.StarmapLeave != null)
            {
                StarmapLeave(this, e);
            }
        }

        /// <summary>
        /// Carries the fleet and the system where it was disbanded. The fleet reference can still
        /// be read by handlers even though the fleet no longer exists in play.
        /// </summary>
        public event EventHandler<GameEventStarmapArgs> StarFleetDisbanded;
        public void FireStarFleetDisbanded(StarFleet f, StarSystem location)
        {
            GameEventStarmapArgs e = new GameEventStarmapArgs();
            e.fleet = f;
            e.location = location;
            this.OnStarFleetDisbanded(e);
        }

        protected virtual void OnStarFleetDisbanded(GameEventStarmapArgs e)
        {
            if (this.StarFleetDisbanded != null)
            {
                StarFleetDisbanded(this, e);
            }
        }

        /// <summary>
        /// Shares GameEventStarmapArgs with StarFleetDisbanded but fills only location. The fleet
        /// field stays at its default, so handlers must not expect a fleet here.
        /// </summary>
        public event EventHandler<GameEventStarmapArgs> StarmapChange;
        public void FireStarmapChange(StarSystem location)
        {
            GameEventStarmapArgs e = new GameEventStarmapArgs();
            e.location = location;
            this.OnStarmapChange(e);
        }

        protected virtual void OnStarmapChange(GameEventStarmapArgs e)
        {
            if (this.StarmapChange != null)
            {
                StarmapChange(this, e);
            }
        }

        /// <summary>
        /// The refitted ship's stock goes into source.
        /// </summary>
        public event EventHandler<GameEventArgsShipStock> ShipRefit;
        public void FireShipRefit(ShipStock ship)
        {
            GameEventArgsShipStock e = new GameEventArgsShipStock();
            e.source = ship;
            this.OnShipRefit(e);
        }

        protected virtual void OnShipRefit(GameEventArgsShipStock e)
        {
            if (this.ShipRefit != null)
            {
                ShipRefit(this, e);
            }
        }

        /// <summary>
        /// Bundles the ship data with the tech level data that was updated for it. Handlers get
        /// both references in one args object.
        /// </summary>
        public event EventHandler<GameEventArgsTechLevelData> ReverseEngineerUpdate;
        public void FireReverseEngineerUpdate(ShipData sd, TechLevelData tld)
        {
            GameEventArgsTechLevelData e = new GameEventArgsTechLevelData();
            e.shipData = sd;
            e.techLevelData = tld;
            this.OnReverseEngineerUpdate(e);
        }

        protected virtual void OnReverseEngineerUpdate(GameEventArgsTechLevelData e)
        {
            if (this.ReverseEngineerUpdate != null)
            {
                ReverseEngineerUpdate(this, e);
            }
        }

        /// <summary>
        /// Passes the loadout being saved by reference. A handler editing it changes the same
        /// object the caller holds.
        /// </summary>
        public event EventHandler<GameEventArgsLoadout> LoadoutSave;
        public void FireLoadoutSave(LoadoutData loadout)
        {
            GameEventArgsLoadout e = new GameEventArgsLoadout();
            e.loadoutData = loadout;
            this.OnLoadoutSave(e);
        }

        protected virtual void OnLoadoutSave(GameEventArgsLoadout e)
        {
            if (this.LoadoutSave != null)
            {
                LoadoutSave(this, e);
            }
        }

        /// <summary>
        /// Raised for an action on an existing notification. NewNotification below is a separate
        /// event with its own args type for newly created ones.
        /// </summary>
        public event EventHandler<GameEventNotificationArgs> NotificationAction;
        public void FireNotificationAction(Notification n)
        {
            GameEventNotificationArgs e = new GameEventNotificationArgs();
            e.notification = n;
            this.OnNotificationAction(e);
        }

        protected virtual void OnNotificationAction(GameEventNotificationArgs e)
        {
            if (this.NotificationAction != null)
            {
                NotificationAction(this, e);
            }
        }

        /// <summary>
        /// Uses GameEventNewNotificationArgs rather than the type used by NotificationAction. The
        /// two events cannot share a handler with a single specific args parameter type.
        /// </summary>
        public event EventHandler<GameEventNewNotificationArgs> NewNotification;
        public void FireNewNotification(Notification notification)
        {
            GameEventNewNotificationArgs e = new GameEventNewNotificationArgs();
            e.notification = notification;
            this.OnNewNotification(e);
        }

        protected virtual void OnNewNotification(GameEventNewNotificationArgs e)
        {
            if (this.NewNotification != null)
            {
                NewNotification(this, e);
            }
        }

        /// <summary>
        /// Funds, research, protomatter and command points events below carry only the faction. No
        /// old or new amount is passed, so handlers read the current value from the faction.
        /// </summary>
        public event EventHandler<GameEventArgs> FundsChange;
        public void FireFundsChange(Faction f)
        {
            GameEventArgs e = new GameEventArgs();
            e.faction = f;
            this.OnFundsChange(e);
        }

        protected virtual void OnFundsChange(GameEventArgs e)
        {
            if (this.FundsChange != null)
            {
                FundsChange(this, e);
            }
        }

        /// <summary>
        /// Same faction-only payload as FundsChange.
        /// </summary>
        public event EventHandler<GameEventArgs> ResearchChange;
        public void FireResearchChange(Faction f)
        {
            GameEventArgs e = new GameEventArgs();
            e.faction = f;
            this.OnResearchChange(e);
        }

        protected virtual void OnResearchChange(GameEventArgs e)
        {
            if (this.ResearchChange != null)
            {
                ResearchChange(this, e);
            }
        }

        /// <summary>
        /// Same faction-only payload as FundsChange.
        /// </summary>
        public event EventHandler<GameEventArgs> ProtomatterChange;
        public void FireProtomatterChange(Faction f)
        {
            GameEventArgs e = new GameEventArgs();
            e.faction = f;
            this.OnProtomatterChange(e);
        }

        protected virtual void OnProtomatterChange(GameEventArgs e)
        {
            if (this.ProtomatterChange != null)
            {
                ProtomatterChange(this, e);
            }
        }

        /// <summary>
        /// Same faction-only payload as FundsChange.
        /// </summary>
        public event EventHandler<GameEventArgs> CommandPointsChange;
        public void FireCommandPointsChange(Faction f)
        {
            GameEventArgs e = new GameEventArgs();
            e.faction = f;
            this.OnCommandPointsChange(e);
        }

        protected virtual void OnCommandPointsChange(GameEventArgs e)
        {
            if (this.CommandPointsChange != null)
            {
                CommandPointsChange(this, e);
            }
        }

        /// <summary>
        /// The modal data travels untyped as object. Handlers have to cast modalDataObject to use
        /// it, and modalType is the value carried alongside it.
        /// </summary>
        public event EventHandler<GameEventModalArgs> CampaignModalChange;
        public void FireCampaignModalChange(ModalManager.ModalTypes modalType, object modalData)
        {
            GameEventModalArgs e = new GameEventModalArgs();
            e.modalType = modalType;
            e.modalDataObject = modalData;
            this.OnCampaignModalChange(e);
        }

        protected virtual void OnCampaignModalChange(GameEventModalArgs e)
        {
            if (this.CampaignModalChange != null)
            {
                CampaignModalChange(this, e);
            }
        }

        /// <summary>
        /// The tactical counterpart of CampaignModalChange. It uses the tactical modal enum and its
        /// own args type but also passes the data as object.
        /// </summary>
        public event EventHandler<GameEventTacticalModalArgs> TacticalModalChange;
        public void FireTacticalModalChange(TacticalModalManager.TacticalModalTypes modalType, object modalData)
        {
            GameEventTacticalModalArgs e = new GameEventTacticalModalArgs();
            e.modalType = modalType;
            e.modalDataObject = modalData;
            this.OnTacticalModalChange(e);
        }

        protected virtual void OnTacticalModalChange(GameEventTacticalModalArgs e)
        {
            if (this.TacticalModalChange != null)
            {
                TacticalModalChange(this, e);
            }
        }

        /// <summary>
        /// Carries the affected ship stock in ss. Handlers re-read the build queue to see the full
        /// change.
        /// </summary>
        public event EventHandler<GameEventArgs> BuildQueueChange;
        public void FireBuildQueueChange(ShipStock shipStock)
        {
            GameEventArgs e = new GameEventArgs();
            e.ss = shipStock;
            this.OnBuildQueueChange(e);
        }

        protected virtual void OnBuildQueueChange(GameEventArgs e)
        {
            if (this.BuildQueueChange != null)
            {
                BuildQueueChange(this, e);
            }
        }

        /// <summary>
        /// The GameEventArgsOps is raised with neither source nor ops assigned. It is only a signal
        /// that selection groups changed.
        /// </summary>
        public event EventHandler<GameEventArgsOps> SelectionGroupChange;
        public void FireSelectionGroupChange()
        {
            GameEventArgsOps e = new GameEventArgsOps();
            this.OnSelectionGroupChange(e);
        }

        protected virtual void OnSelectionGroupChange(GameEventArgsOps e)
        {
            if (this.SelectionGroupChange != null)
            {
                SelectionGroupChange(this, e);
            }
        }

        /// <summary>
        /// The group id is passed as a plain int in val.
        /// </summary>
        public event EventHandler<GameEventArgsInt> SelectionGroupItemExpand;
        public void FireSelectionGroupItemExpand(int groupId)
        {
            GameEventArgsInt e = new GameEventArgsInt();
            e.val = groupId;
            this.OnSelectionGroupItemExpand(e);
        }

        protected virtual void OnSelectionGroupItemExpand(GameEventArgsInt e)
        {
            if (this.SelectionGroupItemExpand != null)
            {
                SelectionGroupItemExpand(this, e);
            }
        }

        /// <summary>
        /// Turn, TurnProcessingComplete and TurnComplete are three separate, payload-free events.
        /// Nothing in this class fires one from another, so their order is whatever the callers
        /// make it.
        /// </summary>
        public event EventHandler<GameEventArgs> Turn;
        public void FireTurn()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnTurn(e);
        }

        protected virtual void OnTurn(GameEventArgs e)
        {
            if (this.Turn != null)
            {
                Turn(this, e);
            }
        }

        /// <summary>
        /// Payload-free. Its subscribers are distinct from those of Turn and TurnComplete.
        /// </summary>
        public event EventHandler<GameEventArgs> TurnProcessingComplete;
        public void FireTurnProcessingComplete()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnTurnProcessingComplete(e);
        }

        protected virtual void OnTurnProcessingComplete(GameEventArgs e)
        {
            if (this.TurnProcessingComplete != null)
            {
                TurnProcessingComplete(this, e);
            }
        }

        /// <summary>
        /// Payload-free, like the other two turn events.
        /// </summary>
        public event EventHandler<GameEventArgs> TurnComplete;
        public void FireTurnComplete()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnTurnComplete(e);
        }

        protected virtual void OnTurnComplete(GameEventArgs e)
        {
            if (this.TurnComplete != null)
            {
                TurnComplete(this, e);
            }
        }

        /// <summary>
        /// Payload-free signal. Results of the battle are not attached to the args.
        /// </summary>
        public event EventHandler<GameEventArgs> AutoBattleProcessingComplete;
        public void FireAutoBattleProcessingComplete()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnAutoBattleProcessingComplete(e);
        }

        protected virtual void OnAutoBattleProcessingComplete(GameEventArgs e)
        {
            if (this.AutoBattleProcessingComplete != null)
            {
                AutoBattleProcessingComplete(this, e);
            }
        }

        /// <summary>
        /// No payload. Handlers read the new starmap position from their own references.
        /// </summary>
        public event EventHandler<GameEventArgs> StarmapMove;
        public void FireStarmapMove()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnStarmapMove(e);
        }

        protected virtual void OnStarmapMove(GameEventArgs e)
        {
            if (this.StarmapMove != null)
            {
                StarmapMove(this, e);
            }
        }

        /// <summary>
        /// Carries only the shipyard. The item being built is not part of the args at start.
        /// </summary>
        public event EventHandler<GameEventShipyardArgs> ShipyardBuildStart;
        public void FireShipyardBuildStart(IShipyard shipyard)
        {
            GameEventShipyardArgs e = new GameEventShipyardArgs();
            e.shipyard = shipyard;
            this.OnShipyardBuildStart(e);
        }

        protected virtual void OnShipyardBuildStart(GameEventShipyardArgs e)
        {
            if (this.ShipyardBuildStart != null)
            {
                ShipyardBuildStart(this, e);
            }
        }

        /// <summary>
        /// Adds the built ShipStock alongside the shipyard, which ShipyardBuildStart does not
        /// provide.
        /// </summary>
        public event EventHandler<GameEventBuildArgs> ShipyardBuildComplete;
        public void FireShipyardBuildComplete(IShipyard shipyard, ShipStock builtItem)
        {
            GameEventBuildArgs e = new GameEventBuildArgs();
            e.shipyard = shipyard;
            e.ship = builtItem;
            this.OnShipyardBuildComplete(e);
        }

        protected virtual void OnShipyardBuildComplete(GameEventBuildArgs e)
        {
            if (this.ShipyardBuildComplete != null)
            {
                ShipyardBuildComplete(this, e);
            }
        }

        /// <summary>
        /// Payload-free. Listeners rebuild what they need from the freshly loaded state.
        /// </summary>
        public event EventHandler<GameEventArgs> StateLoad;
        public void FireStateLoad()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnStateLoad(e);
        }

        protected virtual void OnStateLoad(GameEventArgs e)
        {
            if (this.StateLoad != null)
            {
                StateLoad(this, e);
            }
        }

        /// <summary>
        /// No key information is passed. Handlers only learn that the interrupt key was pressed.
        /// </summary>
        public event EventHandler<GameEventArgs> InterruptKeyPress;
        public void FireInterruptKeyPress()
        {
            GameEventArgs e = new GameEventArgs();
            this.OnInterruptKeyPress(e);
        }

        protected virtual void OnInterruptKeyPress(GameEventArgs e)
        {
            if (this.InterruptKeyPress != null)
            {
                InterruptKeyPress(this, e);
            }
        }

        /// <summary>
        /// Unlike the single-ship events, this fills ops and leaves source unset. The list is
        /// stored by reference, so it is shared with the caller.
        /// </summary>
        public event EventHandler<GameEventArgsOps> ShipsSelected;
        public void FireShipsSelected(List<OperationsControl> ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.ops = ops;
            this.OnShipsSelected(e);
        }

        protected virtual void OnShipsSelected(GameEventArgsOps e)
        {
            if (this.ShipsSelected != null)
            {
                ShipsSelected(this, e);
            }
        }

        /// <summary>
        /// Uses the same args type as NewOrder. Only the event tells handlers that goals were
        /// assigned for this job item.
        /// </summary>
        public event EventHandler<GameEventArgsJobQueueItem> GoalsAssigned;
        public void FireGoalsAssigned(JobQueueItem jqi)
        {
            GameEventArgsJobQueueItem e = new GameEventArgsJobQueueItem();
            e.jobQueueItem = jqi;
            this.OnGoalsAssigned(e);
        }

        protected virtual void OnGoalsAssigned(GameEventArgsJobQueueItem e)
        {
            if (this.GoalsAssigned != null)
            {
                GoalsAssigned(this, e);
            }
        }

        /// <summary>
        /// Target is optional and defaults to null, so handlers must allow an order with no target
        /// objects. jobType, targetPart and silent are not set here.
        /// </summary>
        public event EventHandler<GameEventArgsOrderInfo> MoveOrderGiven;
        public void FireMoveOrderGiven(List<OperationsControl> selectedOps, List<GameObject> target = null)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = target;
            this.OnMoveOrderGiven(e);
        }

        protected virtual void OnMoveOrderGiven(GameEventArgsOrderInfo e)
        {
            if (this.MoveOrderGiven != null)
            {
                MoveOrderGiven(this, e);
            }
        }

        /// <summary>
        /// Two overloads target either whole objects or specific parts. The first sets jobType to
        /// Job.Attack and clears targetPart. For example, an attack on a ship's object list arrives
        /// as Attack with target filled and targetPart null.
        /// </summary>
        public event EventHandler<GameEventArgsOrderInfo> AttackOrderGiven;
        public void FireAttackOrderGiven(List<OperationsControl> selectedOps, List<GameObject> target, bool silent = false)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = target;
            e.targetPart = null;
            e.jobType = Job.Attack;
            e.silent = silent;
            this.OnAttackOrderGiven(e);
        }
        /// <summary>
        /// The part overload sets jobType to Job.AttackPart and nulls target. Handlers can switch
        /// on jobType to know which of the two lists to read.
        /// </summary>
        public void FireAttackOrderGiven(List<OperationsControl> selectedOps, List<ITargettablePart> targetPart, bool silent = false)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = null;
            e.targetPart = targetPart;
            e.jobType = Job.AttackPart;
            e.silent = silent;
            this.OnAttackOrderGiven(e);
        }

        /// <summary>
        /// Both overloads route here, so one subscriber list receives object and part attacks
        /// alike.
        /// </summary>
        protected virtual void OnAttackOrderGiven(GameEventArgsOrderInfo e)
        {
            if (this.AttackOrderGiven != null)
            {
                AttackOrderGiven(this, e);
            }
        }

        /// <summary>
        /// Like the attack overloads, but the caller supplies jobType. Handlers must read it to
        /// know what kind of order this is. Exactly one of target and targetPart is assigned, and
        /// the other is set to null.
        /// </summary>
        public event EventHandler<GameEventArgsOrderInfo> GeneralOrderGiven;
        public void FireGeneralOrderGiven(List<OperationsControl> selectedOps, List<GameObject> target, Job jobType, bool silent = false)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = target;
            e.targetPart = null;
            e.jobType = jobType;
            e.silent = silent;
            this.OnGeneralOrderGiven(e);
        }
        /// <summary>
        /// Part-targeted overload: target is explicitly null and targetPart holds the parts.
        /// </summary>
        public void FireGeneralOrderGiven(List<OperationsControl> selectedOps, List<ITargettablePart> targetPart, Job jobType, bool silent = false)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = null;
            e.targetPart = targetPart;
            e.jobType = jobType;
            e.silent = silent;
            this.OnGeneralOrderGiven(e);
        }

        protected virtual void OnGeneralOrderGiven(GameEventArgsOrderInfo e)
        {
            if (this.GeneralOrderGiven != null)
            {
                GeneralOrderGiven(this, e);
            }
        }


        /// <summary>
        /// jobType is not assigned by this method, so it keeps whatever value
        /// GameEventArgsOrderInfo starts with. Handlers identify capture orders by this event
        /// rather than by jobType.
        /// </summary>
        public event EventHandler<GameEventArgsOrderInfo> CaptureOrderGiven;
        public void FireCaptureOrderGiven(List<OperationsControl> selectedOps, List<GameObject> target, bool silent = false)
        {
            GameEventArgsOrderInfo e = new GameEventArgsOrderInfo();
            e.selectedOps = selectedOps;
            e.target = target;
            e.targetPart = null;
            e.silent = silent;
            this.OnCaptureOrderGiven(e);
        }

        protected virtual void OnCaptureOrderGiven(GameEventArgsOrderInfo e)
        {
            if (this.CaptureOrderGiven != null)
            {
                CaptureOrderGiven(this, e);
            }
        }

        /// <summary>
        /// The only ops event here that fills both fields: source is the ship the docking finished
        /// at, and ops is the list of ships, stored by reference.
        /// </summary>
        public event EventHandler<GameEventArgsOps> DockingCompleted;
        public void FireDockingCompleted(OperationsControl source, List<OperationsControl> ops)
        {
            GameEventArgsOps e = new GameEventArgsOps();
            e.ops = ops;
            e.source = source;
            this.OnDockingCompleted(e);
        }

        protected virtual void OnDockingCompleted(GameEventArgsOps e)
        {
            if (this.DockingCompleted != null)
            {
                DockingCompleted(this, e);
            }
        }

        /// <summary>
        /// Carries the star system in location so the loadout screen can open for that place.
        /// </summary>
        public event EventHandler<GameEventManagerTabSwitchArgs> LaunchLoadoutScreen;
        public void FireLaunchLoadoutScreen(StarSystem starSystem)
        {
            GameEventManagerTabSwitchArgs e = new GameEventManagerTabSwitchArgs();
            e.location = starSystem;
            this.OnLaunchLoadoutScreen(e);
        }

        protected virtual void OnLaunchLoadoutScreen(GameEventManagerTabSwitchArgs e)
        {
            if (this.LaunchLoadoutScreen != null)
            {
                LaunchLoadoutScreen(this, e);
            }
        }

        /// <summary>
        /// Mirrors MissionMessage for campaigns, pairing the campaign with the command data that
        /// produced the message.
        /// </summary>
        public event EventHandler<CampaignMessageArgs> CampaignMessage;
        public void FireCampaignMessage(JALNERO.Core.DFScript.Campaigns.Campaign campaign, DFScriptController.CommandData cm)
        {
            CampaignMessageArgs e = new CampaignMessageArgs();
            e.campaignMessageData = cm;
            e.campaign = campaign;
            OnCampaignMessage(e);
        }

        protected virtual void OnCampaignMessage(CampaignMessageArgs e)
        {
            if (CampaignMessage != null)
            {
                CampaignMessage(this, e);
            }
        }

        /// <summary>
        /// Same inputs as CampaignMessage but a separate event and args type, so pop-up listeners
        /// and ordinary message listeners stay apart.
        /// </summary>
        public event EventHandler<CampaignPopUpMessageArgs> CampaignPopUpMessage;
        public void FireCampaignPopUpMessage(JALNERO.Core.DFScript.Campaigns.Campaign campaign, DFScriptController.CommandData cm)
        {
            CampaignPopUpMessageArgs e = new CampaignPopUpMessageArgs();
            e.campaignPopUpMessageData = cm;
            e.campaign = campaign;
            OnCampaignPopUpMessage(e);
        }

        protected virtual void OnCampaignPopUpMessage(CampaignPopUpMessageArgs e)
        {
            if (CampaignPopUpMessage != null)
            {
                CampaignPopUpMessage(this, e);
            }
        }
        /// <summary>
        /// The bool goes into setting: true turns guided mode on and false turns it off.
        /// </summary>
        public event EventHandler<GameEventArgsBool> TutorialSetGuidedMode;
        public void FireTutorialSetGuidedMode(bool enabled)
        {
            GameEventArgsBool e = new GameEventArgsBool();
            e.setting = enabled;
            this.OnTutorialSetGuidedMode(e);
        }

        protected virtual void OnTutorialSetGuidedMode(GameEventArgsBool e)
        {
            if (this.TutorialSetGuidedMode != null)
            {
                TutorialSetGuidedMode(this, e);
            }
        }

        /// <summary>
        /// Highlight, force click and visibility below share GameEventArgsTutorialElement but fill
        /// different fields. This one sets elementName, setting and triggerRef.
        /// </summary>
        public event EventHandler<GameEventArgsTutorialElement> TutorialElementHighlight;
        public void FireTutorialElementHighlight(string elementName, bool highlight, string triggerRef)
        {
            GameEventArgsTutorialElement e = new GameEventArgsTutorialElement();
            e.elementName = elementName;
            e.setting = highlight;
            e.triggerRef = triggerRef;
            this.OnTutorialElementHighlight(e);
        }

        protected virtual void OnTutorialElementHighlight(GameEventArgsTutorialElement e)
        {
            if (this.TutorialElementHighlight != null)
            {
                TutorialElementHighlight(this, e);
            }
        }

        /// <summary>
        /// Sets elementName and mouseButton only. setting and triggerRef keep their defaults.
        /// </summary>
        public event EventHandler<GameEventArgsTutorialElement> TutorialElementForceClick;
        public void FireTutorialElementForceClick(string elementName, PointerEventData.InputButton button)
        {
            GameEventArgsTutorialElement e = new GameEventArgsTutorialElement();
            e.elementName = elementName;
            e.mouseButton = button;
            this.OnTutorialElementForceClick(e);
        }

        protected virtual void OnTutorialElementForceClick(GameEventArgsTutorialElement e)
        {
            if (this.TutorialElementForceClick != null)
            {
                TutorialElementForceClick(this, e);
            }
        }

        /// <summary>
        /// Sets elementName and setting, here meaning visible. triggerRef and mouseButton are left
        /// unset.
        /// </summary>
        public event EventHandler<GameEventArgsTutorialElement> TutorialElementVisiblity;
        public void FireTutorialElementVisiblity(string elementName, bool visible)
        {
            GameEventArgsTutorialElement e = new GameEventArgsTutorialElement();
            e.elementName = elementName;
            e.setting = visible;
            this.OnTutorialElementVisiblity(e);
        }

        protected virtual void OnTutorialElementVisiblity(GameEventArgsTutorialElement e)
        {
            if (this.TutorialElementVisiblity != null)
            {
                TutorialElementVisiblity(this, e);
            }
        }

        /// <summary>
        /// Mission-side tutorial message with the mission and the command data.
        /// CampaignTutorialMessage below is the campaign-side equivalent with a different args
        /// type.
        /// </summary>
        public event EventHandler<TutorialMessageArgs> TutorialMessage;
        public void FireTutorialMessage(Mission mission, DFScriptController.CommandData cd)
        {
            TutorialMessageArgs e = new TutorialMessageArgs();
            e.mission = mission;
            e.missionMessageData = cd;
            this.OnTutorialMessage(e);
        }

        protected virtual void OnTutorialMessage(TutorialMessageArgs e)
        {
            if (this.TutorialMessage != null)
            {
                TutorialMessage(this, e);
            }
        }

        /// <summary>
        /// Campaign-side tutorial message. The command data is stored in campaignMessageData.
        /// </summary>
        public event EventHandler<CampaignTutorialMessageArgs> CampaignTutorialMessage;
        public void FireCampaignTutorialMessage(JALNERO.Core.DFScript.Campaigns.Campaign campaign, DFScriptController.CommandData cd)
        {
            CampaignTutorialMessageArgs e = new CampaignTutorialMessageArgs();
            e.campaign = campaign;
            e.campaignMessageData = cd;
            this.OnCampaignTutorialMessage(e);
        }

        protected virtual void OnCampaignTutorialMessage(CampaignTutorialMessageArgs e)
        {
            if (this.CampaignTutorialMessage != null)
            {
                CampaignTutorialMessage(this, e);
            }
        }

        /// <summary>
        /// The element's tag is read while the args are built, so a null element fails here before
        /// any handler is called. The raw pointer data is passed through for handlers that need
        /// button or position.
        /// </summary>
        public event EventHandler<GameEventTutorialArgs> TutorialClick;
        public void FireTutorialClick(TutorialElement tutorialItemGameObject, PointerEventData pointerEventData)
        {
            GameEventTutorialArgs e = new GameEventTutorialArgs();
            e.tutorialElement = tutorialItemGameObject;
            e.tutorialItemTag = tutorialItemGameObject.tutorialTag;
            e.pointerEventData = pointerEventData;
            this.OnTutorialClick(e);
        }

        protected virtual void OnTutorialClick(GameEventTutorialArgs e)
        {
            if (this.TutorialClick != null)
            {
                TutorialClick(this, e);
            }
        }

        /// <summary>
        /// Copies the element's tag into the args as well as the element itself. This also means a
        /// null element fails before the event is raised.
        /// </summary>
        public event EventHandler<GameEventTutorialArgs> NewTutorialElement;
        public void FireNewTutorialElement(TutorialElement tutorialItemGameObject)
        {
            GameEventTutorialArgs e = new GameEventTutorialArgs();
            e.tutorialElement = tutorialItemGameObject;
            e.tutorialItemTag = tutorialItemGameObject.tutorialTag;
            this.OnNewTutorialElement(e);
        }

        protected virtual void OnNewTutorialElement(GameEventTutorialArgs e)
        {
            if (this.NewTutorialElement != null)
            {
                NewTutorialElement(this, e);
            }
        }

        /// <summary>
        /// Reads the tag at fire time, so handlers get it even if the element is being torn down.
        /// No pointer data is set.
        /// </summary>
        public event EventHandler<GameEventTutorialArgs> DestroyedTutorialElement;
        public void FireDestroyedTutorialElement(TutorialElement tutorialItemGameObject)
        {
            GameEventTutorialArgs e = new GameEventTutorialArgs();
            e.tutorialElement = tutorialItemGameObject;
            e.tutorialItemTag = tutorialItemGameObject.tutorialTag;
            this.OnDestroyedTutorialElement(e);
        }

        protected virtual void OnDestroyedTutorialElement(GameEventTutorialArgs e)
        {
            if (this.DestroyedTutorialElement != null)
            {
                DestroyedTutorialElement(this, e);
            }
        }

        /// <summary>
        /// show defaults to true and startingElement to null. A call with only element and type
        /// shows an effect with no start element, and the caller passes false to hide it.
        /// </summary>
        public event EventHandler<GameEventArgsHighlightElement> UIEffect;
        public void FireUIEffect(GameObject element, GameEventArgsHighlightElement.HighlightType highlightType, bool show = true, GameObject startingElement = null)
        {
            GameEventArgsHighlightElement e = new GameEventArgsHighlightElement();
            e.startElement = startingElement;
            e.targetElement = element;
            e.highlightType = highlightType;
            e.show = show;
            this.OnUIEffect(e);
        }

        protected virtual void OnUIEffect(GameEventArgsHighlightElement e)
        {
            if (this.UIEffect != null)
            {
                UIEffect(this, e);
            }
        }

        /// <summary>
        /// Uses StarmapArgs, a different type from the GameEventStarmapArgs of StarmapChange,
        /// although both carry only a location here.
        /// </summary>
        public event EventHandler<StarmapArgs> StarmapHubChange;
        public void FireStarmapHubChange(StarSystem location)
        {
            StarmapArgs e = new StarmapArgs();
            e.location = location;
            this.OnStarmapHubChange(e);
        }

        protected virtual void OnStarmapHubChange(StarmapArgs e)
        {
            if (this.StarmapHubChange != null)
            {
                StarmapHubChange(this, e);
            }
        }

        /// <summary>
        /// Passes the notification data straight through to handlers.
        /// </summary>
        public event EventHandler<TacticalNotificationArgs> TacticalNotification;
        public void FireTacticalNotification(TacticalNotificationData tacticalNotification)
        {
            TacticalNotificationArgs e = new TacticalNotificationArgs();
            e.notification = tacticalNotification;
            this.OnTacticalNotification(e);
        }

        protected virtual void OnTacticalNotification(TacticalNotificationArgs e)
        {
            if (this.TacticalNotification != null)
            {
                TacticalNotification(this, e);
            }
        }

        /// <summary>
        /// Carries the withdrawing faction in f and the system it withdraws from in location.
        /// </summary>
        public event EventHandler<GameEventWithdrawArgs> TacticalWithdrawl;
        public void FireTacticalWithdrawl(Faction f, StarSystem from)
        {
            GameEventWithdrawArgs e = new GameEventWithdrawArgs();
            e.f = f;
            e.location = from;
            this.OnTacticalWithdrawl(e);
        }

        protected virtual void OnTacticalWithdrawl(GameEventWithdrawArgs e)
        {
            if (this.TacticalWithdrawl != null)
            {
                TacticalWithdrawl(this, e);
            }
        }

        /// <summary>
        /// cd is optional. When only the controller changed, handlers receive a null commandData
        /// and should treat the change as controller-wide.
        /// </summary>
        public event EventHandler<ViaEditorEventArgsScriptControllerData> ScriptControllerDataChange;
        public void FireScriptControllerDataChange(DFScriptController md, DFScriptController.CommandData cd = null)
        {
            ViaEditorEventArgsScriptControllerData e = new ViaEditorEventArgsScriptControllerData();
            e.scriptController = md;
            e.commandData = cd;
            this.OnScriptControllerDataChange(e);
        }

        protected virtual void OnScriptControllerDataChange(ViaEditorEventArgsScriptControllerData e)
        {
            if (this.ScriptControllerDataChange != null)
            {
                ScriptControllerDataChange(this, e);
            }
        }

        /// <summary>
        /// Uses the non-generic EventHandler and passes null as the event args. Handlers must not
        /// read anything from e, which is always null for this event.
        /// </summary>
        public event EventHandler TacticalReady;
        public void FireTacticalReady()
        {
            this.OnTacticalReady();
        }

        protected virtual void OnTacticalReady()
        {
            if (this.TacticalReady != null)
            {
                TacticalReady(this, null);
            }
        }

        /// <summary>
        /// The ship whose rank changed goes into source.
        /// </summary>
        public event EventHandler<GameEventArgsShipStock> RankChange;
        public void FireRankChange(ShipStock shipStock)
        {
            GameEventArgsShipStock e = new GameEventArgsShipStock();
            e.source = shipStock;
            this.OnRankChange(e);
        }

        protected virtual void OnRankChange(GameEventArgsShipStock e)
        {
            if (this.RankChange != null)
            {
                RankChange(this, e);
            }
        }
        /// <summary>
        /// Only the category name is sent. Handlers look up whether that category is now enabled.
        /// </summary>
        public event EventHandler<GameEventArgsInputCategory> InputEnableChange;
        public void FireInputEnableChange(string categoryName)
        {
            GameEventArgsInputCategory e = new GameEventArgsInputCategory();
            e.categoryName = categoryName;
            this.OnInputEnableChange(e);
        }

        protected virtual void OnInputEnableChange(GameEventArgsInputCategory e)
        {
            if (this.InputEnableChange != null)
            {
                InputEnableChange(this, e);
            }
        }

        /// <summary>
        /// Carries the faction receiving the ore and the amount as an int. A call with 50 reaches
        /// handlers with amount 50 and the given faction.
        /// </summary>
        public event EventHandler<GameEventArgsOreDrop> OreDrop;
        public void FireOreDrop(Faction f, int amount)
        {
            GameEventArgsOreDrop e = new GameEventArgsOreDrop();
            e.faction = f;
            e.amount = amount;
            OnOreDrop(e);
        }

        protected virtual void OnOreDrop(GameEventArgsOreDrop e)
        {
            if (OreDrop != null)
            {
                OreDrop(this, e);
            }
        }

        /// <summary>
        /// setting holds the new pause state, true meaning paused as passed by the caller.
        /// </summary>
        public event EventHandler<GameEventArgsBool> PauseStateChange;

        public void FirePauseStateChange(bool newState)
        {
            GameEventArgsBool e = new GameEventArgsBool();
            e.setting = newState;
            OnPauseStateChange(e);
        }

        protected virtual void OnPauseStateChange(GameEventArgsBool e)
        {
            if (PauseStateChange != null)
            {
                PauseStateChange(this, e);
            }
        }

        /// <summary>
        /// setting carries whether an edit field is now active. Listeners can use it to tell when
        /// text entry has focus.
        /// </summary>
        public event EventHandler<GameEventArgsBool> EditFieldActive;

        public void FireEditFieldActive(bool newState)
        {
            GameEventArgsBool e = new GameEventArgsBool();
            e.setting = newState;
            OnEditFieldActive(e);
        }

        protected virtual void OnEditFieldActive(GameEventArgsBool e)
        {
            if (EditFieldActive != null)
            {
                EditFieldActive(this, e);
            }
        }
    }
}
