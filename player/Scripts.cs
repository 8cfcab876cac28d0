using JALNERO;
using JALNERO.Core.CampaignManager.UI.Modals;
using JALNERO.Core.DFScript.Campaigns;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Tutorial;
using JALNERO.UI.Animation;
using JALNERO.UI.Buttons;
using JALNERO.UI.CampaignManager.Modals;
using JALNERO.UI.Tactical.CampaignMessages;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the manager scene holds for the campaign script's messages, tutorial and pop-ups: each
    /// message box holding its own texts and button, the buttons tagged as the tutorial elements the
    /// script waits on, the tutorial's controller, and the pop-up's buttons wired as the scene file
    /// wires them.
    /// Runs once the scene's fields are filled; what it adds is filled after.
    /// </summary>
    public static class Scripts
    {
        public static void manager(GameObject root)
        {
            CampaignMessageManager messages = root.GetComponentInChildren<CampaignMessageManager>(true);
            messages.title = Wiring.add<TextPrinter>("title", messages.messageBox);
            messages.description = Wiring.add<TextPrinter>("description", messages.messageBox);
            messages.icon.transform.SetParent(messages.messageBox.transform, false);
            messages.messageButtonContainer.transform.SetParent(messages.messageBox.transform, false);
            messages.messageButtonText = Wiring.add<TextPrinter>("messageButtonText", messages.messageButtonContainer);
            messages.tutorialDescription = Wiring.add<TextPrinter>("tutorialDescription", messages.tutorialMessageBox);
            messages.tutorialButtonContainer.transform.SetParent(messages.tutorialMessageBox.transform, false);
            messages.tutorialButtonText = Wiring.add<TextPrinter>("tutorialButtonText", messages.tutorialButtonContainer);
            tutorialButton(messages.messageButtonContainer, "campaignMessage/button");
            tutorialButton(messages.tutorialButtonContainer, "tutorialMessage/button");

            // The tutorial's elements, which the script highlights, shows, hides and clicks.
            TutorialElementsController tutorial = Wiring.add<TutorialElementsController>("TutorialElementsController", root);
            tutorial.tutorialHighlighter = PlayerLoop.BuildAsset(() => new GameObject("tutorialHighlighter", typeof(RectTransform), typeof(Canvas)));
            tutorial.guidedModeScreen = Wiring.add<Image>("guidedModeScreen", tutorial.gameObject, false).gameObject;

            ModalManager modals = root.GetComponentInChildren<ModalManager>(true);
            PopUpMessageController popUp = modals.popUpMessageController;
            button(popUp.continueButton, modals.close);
            button(popUp.loadButton, () => Service<SupervisorService>.GetInstance().loadAutosave());
            button(popUp.quitButton, quit);
            button(popUp.quitWithCreditsButton, () => SceneManager.LoadScene("Scenes/credits"));
        }

        /// <summary>Quit ends the run; its exit code is 1 when the campaign was lost.</summary>
        static void quit()
        {
            Application.Quit(Service<SupervisorService>.GetInstance().match.state.campaign.campaignState == ConditionState.Failed ? 1 : 0);
        }

        /// <summary>A message box's button: its click is the tutorial click of its tag.</summary>
        static void tutorialButton(GameObject container, string tag)
        {
            TutorialElement element = container.AddComponent<TutorialElement>();
            element.tutorialTag = tag;
            container.AddComponent<Button>().onClick.AddPersistentListener(element.manualTrigger);
        }

        /// <summary>A pop-up button (the one the scene's fields hold), its Button on the same object, calling handler.</summary>
        static void button(ConfigurableButton configurable, UnityAction handler)
        {
            Object.DestroyImmediate(configurable.button.gameObject);
            configurable.button = configurable.gameObject.AddComponent<Button>();
            configurable.button.onClick.AddPersistentListener(handler);
        }
    }
}
