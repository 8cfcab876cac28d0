/*
 * Runs a countdown for a mission, measured against the mission's own clock. Activation records the
 * start time, fires an activate event, dispatches the data's onActivate nodes and subscribes to
 * the supervisor's timer-finish event. Each call to update recomputes the remaining time and fires
 * that finish event once it reaches zero. Every subscribed timer receives every finish event, so
 * the handler checks which timer the args name before it runs its onFinish nodes. Export and
 * import copy the runtime fields, so a loaded timer resumes without re-running its activation
 * nodes.
 */
using UnityEngine;
using static JALNERO.Core.Data.GameState.StateData.TacticalStateData.MissionStateData;

using JALNERO.Core.DFScript.Common;
namespace JALNERO.Core.DFScript.Missions
{
    using Events.Args;
    using Supervisor;
    using static Data.MissionData;

    
    
    
    public class MissionTimer : IDFEventEmitter
    {
        public Mission mission;
        public MissionTimerData missionTimerData;

        public bool active;
        public bool activatedOnce;
        /// <summary>
        /// Mission time at which the countdown started; remaining time is measured from here.
        /// </summary>
        public float startedAt;
        public float timeLeft;
        public bool finished;

        public MissionTimer(Mission mission, MissionTimerData missionTimerData) {
            this.mission = mission;
            this.missionTimerData = missionTimerData;
        }

        /// <summary>
        /// Restarts the countdown and clears finished; an inactive timer also forgets it was
        /// activated, so its next activate restarts the clock and runs as a first activation.
        /// </summary>
        public void reset()
        {
            resetClock();
            finished = false;
            if (!active)
            {
                activatedOnce = false;
            }
        }

        void resetClock()
        {
            startedAt = mission.missionTime;
        }

        public void activate(bool resumeFromLoad = false) {
            
            this.active = true;
            if (!resumeFromLoad)
            {
                // Only the first activation starts the clock; activating again after deactivate
                // keeps the old start time, so the countdown continues rather than restarting.
                if (!activatedOnce)
                {
                    this.activatedOnce = true;
                    resetClock();
                }

                Debug.Log("Activate timer: " + missionTimerData.displayName);
                SupervisorService.GetInstance().events.FireMissionTimerActivate(this);


                for (int i = 0; i < missionTimerData.onActivate.Count; i++)
                {
                    mission.nodeDispatcher(missionTimerData.onActivate[i]);
                }
            }

            // One subscription however often it is activated; it stays until deactivate, so a
            // reset timer finishes again.
            SupervisorService.GetInstance().events.MissionTimerFinish -= finishHandler;
            SupervisorService.GetInstance().events.MissionTimerFinish += finishHandler;
        }

        /// <summary>
        /// Unsubscribing means a finish event raised later runs no onFinish nodes for this timer,
        /// and update stops counting because active is false.
        /// </summary>
        public void deactivate() {

            active = false;

            SupervisorService.GetInstance().events.FireMissionTimerDeactivate(this);
            SupervisorService.GetInstance().events.MissionTimerFinish -= finishHandler;

            for (int i = 0; i < missionTimerData.onDeactivate.Count; i++)
            {
                mission.nodeDispatcher(missionTimerData.onDeactivate[i]);
            }
        }

        public void finishHandler(object sender, MissionTimerArgs args)
        {
            if (args.missionTimer == this)
            {
                for (int i = 0; i < missionTimerData.onFinish.Count; i++)
                {
                    mission.nodeDispatcher(missionTimerData.onFinish[i]);
                }
            }
        }

        public void update()
        {
            if (!finished && active)
            {
                // With 60 seconds, started at mission time 10 and now at 45, timeLeft is 60 - (45
                // - 10) = 25.
                timeLeft = missionTimerData.seconds - (mission.missionTime - startedAt);
                if (timeLeft <= 0)
                {
                    timeLeft = 0;
                    // The finished flag stops the finish event from firing again on later updates
                    // until reset clears it.
                    finished = true;
                    SupervisorService.GetInstance().events.FireMissionTimerFinish(this);
                }
            }
        }

        public string[] getEventNames() {
            return new string[] { "onActivate", "onDeactivate", "onFinish" };
        }

        public TimerStateData exportStateData()
        {
            return new TimerStateData(){
                refName = missionTimerData.refName,
                active = active,
                activatedOnce = activatedOnce,
                startedAt = startedAt,
                timeLeft = timeLeft,
                finished = finished
            };

        }

        public void importStateData(TimerStateData tsd)
        {
            // activate(true) only subscribes the finish handler without firing events or
            // onActivate nodes; the saved fields below then overwrite the clock state it left.
            if (tsd.active)
            {
                activate(true);
            }
            else
            {
                active = false;
            }
            startedAt = tsd.startedAt;
            activatedOnce = tsd.activatedOnce;
            timeLeft = tsd.timeLeft;
            finished = tsd.finished;
        }
    }
}
