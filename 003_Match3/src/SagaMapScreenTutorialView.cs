/*
 * Runs the saga map's tutorial steps and then plays any story sequence that
 * MatchGameScreenTutorialView queued after a won level. ProcessSequence returns at once outside
 * the tutorial. ShowQueuedStorySequence runs either way, so story sequences play even when no
 * tutorial is active.
 */
using UnityEngine;
using GameServer;

public class SagaMapScreenTutorialView :BaseTutorialView
{
    public override void Init()
    {
        base.Init();

        ProcessSequence();
        ShowQueuedStorySequence();
   }

    #region Implements BaseTutorialView

    protected override void ProcessSequence()
    {       
        if (!gamestate.Tutorial.IsTutorialActive())
        {
            return;
        }

        switch (curSequence)
        {
            case "Intro":
                // The tutorial-start analytics event is sent when the Intro step is processed,
                // before its dialogs are shown. The step advances when the dialogs finish.
                Analytics.tutorialStart();

                ShowTutorialDialogs(AdvanceStep);
                break;
            case "UpgradeCurrencyIntro":
            // These steps have nothing to show on the saga map and advance as soon as they are
            // reached.
            case "DoctorUpgradeSummarize":
                AdvanceStep();
                break;
        }
    }

    #endregion
    private void ShowQueuedStorySequence()
    {
        string queuedSagaMapStorySequence = gamestate.Tutorial.GetQueuedSagaMapStorySequence();
        // A null value means no story sequence is queued.
        if (queuedSagaMapStorySequence != null)
        {
            DialogData storyDialog = gamestate.Tutorial.GetStoryDialog(queuedSagaMapStorySequence);
            ShowStoryDialog(queuedSagaMapStorySequence, storyDialog, () =>
                {
                    // The sequence is marked viewed and the queue is cleared, so reloading the
                    // saga map does not play it again.
                    gamestate.ExecuteCommand(new CommandApi.MarkStorySequenceViewed(queuedSagaMapStorySequence));
                    gamestate.ExecuteCommand(new CommandApi.SetQueuedSagaMapStorySequence(null)); // no sequence to fire again when we reload the saga map.

                    // After the Ep100Resolution sequence, a two-button popup is shown. Its OK
                    // action opens the URL from the localized "SURVEY_URL" entry and records a
                    // SurveyClicked command.
                    if (queuedSagaMapStorySequence == "Ep100Resolution")
                    {
                        MenuSystem.GamePopup<GenericPopupScreen>.EnableNoButton(true); 
                        GenericPopupScreen.SetNoButtonText(Loc.Get("END_GAME_POPUP_NO_BUTTON"));
                        GenericPopupScreen.SetOkButtonText(Loc.Get("END_GAME_POPUP_OK_BUTTON"));
                        GenericPopupScreen.SetOnOKAction(() =>
                        {
                            Application.OpenURL(Loc.Get("SURVEY_URL"));
                            gamestate.ExecuteCommand(new CommandApi.SurveyClicked());
                        });
                        GenericPopupScreen.Show(Loc.Get("END_GAME_POPUP_TITLE"), Loc.Get("END_GAME_POPUP_DESC"));

                    }
                });
        }
        
    }

}
