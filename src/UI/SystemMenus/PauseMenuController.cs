using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALNERO.UI.SystemMenus
{
    /// <summary>
    /// The in-game pause menu. The interrupt key (Escape) opens it and pauses the match from the
    /// menu, and closes it again; while closed the menu's object is inactive.
    /// </summary>
    public class PauseMenuController : MonoBehaviour
    {
        public const string mainMenuSceneName = "mainMenu";

        /// <summary>
        /// Subscribes here rather than in OnEnable, so the hidden menu still hears the interrupt
        /// key, then hides the menu until that key is pressed.
        /// </summary>
        void Awake()
        {
            Service<SupervisorService>.GetInstance().events.InterruptKeyPress += interruptKeyPressHandler;
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.InterruptKeyPress -= interruptKeyPressHandler;
        }

        /// <summary>
        /// Opens the menu when it is hidden (the end of photo mode begun under the menu's pause
        /// fires the key too, to bring it back) and closes it when it is open.
        /// </summary>
        private void interruptKeyPressHandler(object sender, GameEventArgs e)
        {
            if (gameObject.activeSelf)
            {
                resume();
            }
            else
            {
                gameObject.SetActive(true);
                Service<SupervisorService>.GetInstance().match.SetPausedFromGlobal(true);
            }
        }

        /// <summary>
        /// Closes the menu and lifts its pause; a tactical pause stays.
        /// </summary>
        public void resume()
        {
            Service<SupervisorService>.GetInstance().match.SetPausedFromGlobal(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Leaves the match at once and returns to the title menu (the menu's button, and the
        /// demo's reset key): the menu pause is lifted so time runs again, the game mode is set to
        /// out-of-game and the title scene is loaded.
        /// </summary>
        public void quickResetToMenu()
        {
            SupervisorService supervisor = Service<SupervisorService>.GetInstance();
            if (supervisor.match != null)
            {
                supervisor.match.resetGameSpeed();
                supervisor.match.SetPausedFromGlobal(false);
            }
            gameObject.SetActive(false);
            supervisor.setGameMode(SupervisorService.GameMode.OutOfGame);
            SceneManager.LoadScene(mainMenuSceneName);
        }
    }
}
