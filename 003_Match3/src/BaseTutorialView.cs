/*
 * Drives tutorial overlays on game menus. Init loads tutorial tuning and the game state API.
 * Subclasses then read the current sequence name through curSequence and react to it in an
 * overridden ProcessSequence. Progress happens through commands run on the game state: AdvanceStep
 * moves one step on and logs analytics, and ContinueNextStep also re-runs ProcessSequence so the
 * next step shows at once. The dialog and tooltip helpers display the current sequence's dialogs.
 * FocusCanvas and ResetCanvas lift a canvas above a darkened overlay and mark the game board as
 * busy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MenuSystem;
using DG.Tweening;
using System;
using Archon.SwissArmyLib.Coroutines;

using static GameServer.TutorialFunctions;

public class BaseTutorialView : GameMenuWidget
{
    [SerializeField]
    protected Image darkenedFocusOverlay;

    [SerializeField]
    protected TutorialTooltip tutorialTooltip;

    protected GameServer.TutorialTuningData tutorialTuning;

    /// <summary>
    /// Reads gamestate with no null check, so Init must run before this is used; isActive is the
    /// only member here that allows gamestate to be unset.
    /// </summary>
    protected string curSequence { get { return gamestate.Tutorial.GetCurrentSequenceName(); } }

    public bool isActive { get { return gamestate != null && gamestate.Tutorial.IsTutorialActive(); } }

    #region GameView methods
    protected override void OnFirstOpen()
    {
    }

    protected override void OnOpen()
    {
    }

    protected override void OnRefresh()
	{
	}

	protected override void OnClose()
	{
	}

    public virtual void Init()
    {
        this.tutorialTuning = GameServerManager.Tuning.tutorial;

        gamestate = GameServerManager.Instance.GetGameStateApi();
	}

    protected virtual void ProcessSequence() { }

    #endregion

    public static void RollbackToKeyStepIfNeeded()
    {
        // Static and gets its own API, so it works without an initialised view.
        var api = GameServerManager.Instance.GetGameStateApi();

        // The rollback command runs only while the tutorial is incomplete and the current step is
        // not a key step; otherwise nothing changes.
        if (!api.Tutorial.IsTutorialComplete() && !api.Tutorial.IsCurrentStepKey())
        {
            api.ExecuteCommand(new GameServer.CommandApi.SetTutorialSequenceLastKeyStep());
        }
    }

    #region flow methods
    protected void AdvanceStep()
    {
        // The step is read before the advance, so analytics records the step just finished, not
        // the new one.
        var currentSeqStep = gamestate.Tutorial.GetCurrentSequenceStep();
        gamestate.ExecuteCommand(new GameServer.CommandApi.AdvanceTutorialStep());
        Analytics.tutorialStep(currentSeqStep);

        // Checked after the advance, so completion is reported on the advance that ends the
        // tutorial.
        if (gamestate.Tutorial.IsTutorialComplete())
        {
            Analytics.tutorialComplete();
        }
    }

    protected void ContinueNextStep()
    {
        AdvanceStep();
        ProcessSequence();
    }

    /// <summary>
    /// Executes the action after a certain number of seconds. If duration is less than zero we execute the action on the next frame.
    /// </summary>
    protected void YieldedAction(Action cmd, float duration = -1f)
    {
        BetterCoroutines.Start(YieldedActionCmd(cmd, duration));
    }

    protected IEnumerator YieldedActionCmd(Action cmd, float duration)
    {
        // A duration of exactly 0 is not below zero, so it takes the WaitForSeconds(0) path rather
        // than the one-frame wait.
        if (duration < 0f)
        {
            yield return null;
        }
        else
        {
            yield return BetterCoroutines.WaitForSeconds(duration);
        }
        cmd?.Invoke();
    }
    protected void ShowTutorialDialogs(Action onClose = null)
    {
        var sequenceDialogs = gamestate.Tutorial.GetCurrentSequenceDialogs();
        // With no dialogs nothing is shown and onClose is never called, so callbacks such as
        // AdvanceStep passed in here do not fire.
        if (sequenceDialogs.Count > 0)
        {
            var showContinue = gamestate.Tutorial.GetTutorialDialogShowContinue(curSequence);
            TutorialDialogPopupScreen.Show(sequenceDialogs, showContinue, onClose);
        } 
    }

    protected void ShowTutorialTooltips(Vector3 position, bool showOkButton = false, Action onClose = null)
    {
        // A missing tooltip returns silently, and onClose is skipped in that case too.
        if (tutorialTooltip == null)
            return;

        var sequenceDialogs = gamestate.Tutorial.GetCurrentSequenceDialogs();
        if (sequenceDialogs.Count > 0)
        {
            tutorialTooltip.Show(sequenceDialogs, position, showOkButton, onClose);
        }
    }

    protected void FocusCanvas(Canvas canvas, int sortOrder = 26)
    {
         canvas.overrideSorting = true;
         canvas.sortingLayerName = "UI";
         // The order is relative to the root canvas: a root at 10 with the default 26 gives 36.
         canvas.sortingOrder = canvas.rootCanvas.sortingOrder + sortOrder;
         darkenedFocusOverlay.enabled = true;
         Menu<MatchGameScreen>.Instance.gameBoard.tutorialBusy = true;
    }

    protected void ResetCanvas(Canvas canvas)
    {
        // Sets fixed values instead of restoring the ones in place before FocusCanvas.
        canvas.sortingLayerName = "Default";
        canvas.sortingOrder = 0;
        canvas.overrideSorting = false;
        darkenedFocusOverlay.enabled = false;
        Menu<MatchGameScreen>.Instance.gameBoard.tutorialBusy = false;
    }

    protected void ShowActiveStoryDialog(StoryTriggerCondition storyTriggerCondition)
    {
        var (storySequence, dialogData) = gamestate.Tutorial.GetActiveStoryDialog(storyTriggerCondition);

        // The story is marked viewed only when the dialog closes, so a null or empty dialog leaves
        // it unmarked.
        ShowStoryDialog(storySequence, dialogData, () => { gamestate.ExecuteCommand(new GameServer.CommandApi.MarkStorySequenceViewed(storySequence)); });
    }

    protected void ShowStoryDialog(string storySequence, GameServer.DialogData dialogData, Action onClose)
    {
        if (dialogData != null && dialogData.DialogDescriptions.Count > 0)
        {
            TutorialDialogPopupScreen.Show(dialogData.DialogDescriptions, dialogData.DialogShowContinueButton, onClose);
        }
    }
    #endregion
}
