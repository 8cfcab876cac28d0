using System;
using System.Collections.Generic;
using JALNERO.Core.Data;
using JALNERO.Core.Data.GameState;
using JALNERO.Core.Events;
using JALNERO.Core.GameState;
using JALNERO.Core.Tactical;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALNERO.Core.Supervisor
{
    /// <summary>
    /// Owns the match, the game mode and the scene changes between the title menu, the manager
    /// (starmap) scene and the tactical (battle) scene.
    /// </summary>
    public class SupervisorService : Service<SupervisorService>
    {
        public enum GameMode
        {
            Manager,
            Tactical,
            OutOfGame,
            editor
        }

        public const string managerSceneName = "Scenes/manager";
        public const string tacticalSceneName = "Scenes/tactical";

        /// <summary>
        /// Read by the editor scene when a battle run from the editor returns.
        /// </summary>
        public static string recoverToCampaign;
        public static string recoverToMission;

        public Match match;
        public bool matchInitialised = false;
        public int creationIndex = 0;
        public StateData cachedRestartState;
        public GameVarsService gameVars = new GameVarsService();
        public SupervisorMedia media = new SupervisorMedia();

        private GameMode gameMode = GameMode.OutOfGame;
        private object startPayload;
        private List<Action> managerLoadCallbacks = new List<Action>();

        /// <summary>
        /// The same object as Service&lt;GameEvents&gt;.GetInstance(), since code fires events both ways.
        /// </summary>
        public GameEvents events
        {
            get { return Service<GameEvents>.GetInstance(); }
        }

        public GameMode getGameMode()
        {
            return gameMode;
        }

        /// <summary>
        /// Sets up a new match of the given type without changing the scene.
        /// </summary>
        public void matchInit(GameType gameType, CampaignData campaignData = null, GameOptions gameOptions = null)
        {
            replaceMatch(new Match(gameType, campaignData, gameOptions));
            match.setupNew();
            matchInitialised = true;
        }

        /// <summary>
        /// Sets up a new match and goes to the scene of the given mode. The scene is loaded when
        /// asked to, or when the scene the caller runs in (sceneName, else the active one) is not
        /// the mode's scene.
        /// </summary>
        public void jumpMatchInit(GameMode mode, GameType gameType, object payload = null, bool loadScene = false, string sceneName = null, CampaignData campaignData = null)
        {
            matchInit(gameType, campaignData);
            gameMode = mode;
            startPayload = payload;
            string target = getSceneName(mode);
            string current = loadScene || sceneName == null ? SceneManager.GetActiveScene().name : sceneName;
            if (target != null && target != current)
            {
                SceneManager.LoadScene(target);
            }
        }

        /// <summary>
        /// Goes to the scene of the given mode, keeping the payload for it. Returning to the
        /// manager from a battle hands on the battle report.
        /// </summary>
        public void setGameMode(GameMode mode, object payload = null)
        {
            GameMode previous = gameMode;
            gameMode = mode;
            if (mode == GameMode.Tactical && payload is TacticalPayload tacticalPayload)
            {
                if (tacticalPayload.restartState != null)
                {
                    cachedRestartState = tacticalPayload.restartState;
                }
                if (match != null && tacticalPayload.locationRefName != null)
                {
                    match.state.setTacticalSystem(match.state.starMap.findByRefName(tacticalPayload.locationRefName));
                }
            }
            if (mode == GameMode.Manager && payload == null && previous == GameMode.Tactical)
            {
                payload = new ManagerPayload { battleReport = Service<BattleReportService>.GetInstance().getBattleReport() };
            }
            startPayload = payload;
            string target = getSceneName(mode);
            if (target != null && match != null)
            {
                SceneManager.LoadScene(target);
            }
        }

        /// <summary>
        /// Restarts the current battle from the state saved when it was launched.
        /// </summary>
        public void restartMission()
        {
            StateData restartState = cachedRestartState;
            string location = match.state.getTacticalSystem() != null ? match.state.getTacticalSystem().refName : null;
            Match restarted = new Match();
            restarted.resetTo(restartState);
            restarted.setupLoaded(restartState);
            replaceMatch(restarted);
            gameMode = GameMode.Manager;
            TacticalPayload payload = new TacticalPayload(match.state.starMap.findByRefName(location));
            payload.restartState = restartState;
            setGameMode(GameMode.Tactical, payload);
        }

        /// <summary>
        /// Continues the game saved after the last turn (the autosave) in the manager scene.
        /// </summary>
        public void loadAutosave()
        {
            StateData saved = new StateData();
            saved.parse(GameData.load<StateData>(new JALNERO.Sys.Paths().getSavePath() + "/autosave." + StateData.extension)[0]);
            Match loaded = new Match();
            loaded.resetTo(saved);
            loaded.setupLoaded(saved);
            replaceMatch(loaded);
            matchInitialised = true;
            setGameMode(GameMode.Manager, new ManagerPayload { loadedState = saved });
        }

        public object getStartPayload()
        {
            return startPayload;
        }

        public void clearStartPayload()
        {
            startPayload = null;
        }

        public void registerCallbackOnManagerLoad(Action callback)
        {
            managerLoadCallbacks.Add(callback);
        }

        public void doManagerCallbackOnLoad()
        {
            List<Action> callbacks = new List<Action>(managerLoadCallbacks);
            managerLoadCallbacks.Clear();
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }

        private void replaceMatch(Match newMatch)
        {
            // The old campaign's handlers sit on the process-wide events and would still react.
            if (match != null && match != newMatch && match.state != null && match.state.campaign != null)
            {
                match.state.campaign.deactivateCampaign();
            }
            match = newMatch;
        }

        private static string getSceneName(GameMode mode)
        {
            switch (mode)
            {
                case GameMode.Manager:
                    return managerSceneName;
                case GameMode.Tactical:
                    return tacticalSceneName;
                default:
                    return null;
            }
        }
    }
}
