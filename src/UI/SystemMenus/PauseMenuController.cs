using JALNERO.Core.Supervisor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALNERO.UI.SystemMenus
{
    /// <summary>
    /// The in-game pause menu.
    /// </summary>
    public class PauseMenuController : MonoBehaviour
    {
        public const string mainMenuSceneName = "mainMenu";

        /// <summary>
        /// Leaves the match at once and returns to the title menu (the demo's reset key): the menu
        /// pause is lifted so time runs again, the game mode is set to out-of-game and the title
        /// scene is loaded.
        /// </summary>
        public void quickResetToMenu()
        {
            SupervisorService supervisor = Service<SupervisorService>.GetInstance();
            if (supervisor.match != null)
            {
                supervisor.match.SetPausedFromGlobal(false);
            }
            gameObject.SetActive(false);
            supervisor.setGameMode(SupervisorService.GameMode.OutOfGame);
            SceneManager.LoadScene(mainMenuSceneName);
        }
    }
}
