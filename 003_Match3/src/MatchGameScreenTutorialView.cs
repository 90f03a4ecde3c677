/*
 * Runs the in-match tutorial steps. Init subscribes to five board and skill events and calls
 * ProcessSequence. When the tutorial is active and the current sequence belongs to the open
 * match's level, ProcessSequence hides every aid and then sets up curSequence's focused tiles,
 * pointer, lifted canvas and tooltip. The event handlers later remove those aids or call
 * ContinueNextStep once the player does the action the step teaches. OnGameEnd advances the step
 * on a win or rolls it back on a loss. The handlers share the gameBoard passed to Init, the
 * focusBlocks list of the last step and the patientHealthFilling flag.
 */
using GameServer;
using Archon.SwissArmyLib.Coroutines;
using DG.Tweening;
using Match3;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchGameScreenTutorialView : BaseTutorialView
{
    [Header("MatchGameScreen Objects")]
    [SerializeField] private Canvas hudCanvas;
    [SerializeField] private Canvas goalsCanvas;
    [SerializeField] private Canvas doctorsCanvas;
    [SerializeField] private Animator healthBarAnimator;

    [Header("Tutorial Highlights")]
    [SerializeField] private GameObject boardSwipePointer;
    [SerializeField] private GameObject boardTapPointer;
    [SerializeField] private GameObject boardLookAtPointer;
    [SerializeField] private GameObject healPatientIntroHighlight;
    [SerializeField] private GameObject puzzleGoalsIntroHighlight;
    [SerializeField] private GameObject skillChargingHighlight;
    [SerializeField] private GameObject skillReadyHighlight;
    [SerializeField] private GameObject switchSkillReadyHighlight;

    private GameBoard gameBoard;
    /// <summary>
    /// Tile indexes the tutorial gives for the current sequence; the first entry is where the
    /// pointer is placed, so a step that uses a pointer needs at least one index.
    /// </summary>
    private List<int> focusBlocks;
    /// <summary>
    /// Loop condition of PatientHealthFillLoop. It is cleared by HealPatientIntro's tooltip
    /// callback and by OnGameEnd.
    /// </summary>
    private bool patientHealthFilling;
    private Color darkenedBlockColor = new Color(0.25f, 0.25f, 0.25f);

    /// <summary>
    /// Removes exactly the five listeners Init added, so a destroyed view receives no more board
    /// events.
    /// </summary>
    public void OnDestroy()
    {
        EventManager.RemoveListener<PerformMoveEvent>(OnPerformMove);
        EventManager.RemoveListener<MoveCompletedEvent>(OnMoveCompleted);
        EventManager.RemoveListener<ColorBombTappedEvent>(OnColorBombTapped);
        EventManager.RemoveListener<SkillChargedEvent>(OnSkillCharged);
        EventManager.RemoveListener<SkillActivatedEvent>(OnSkillActivated);
    }

    #region Tutorial API

    /// <summary>
    /// Listeners are added before ProcessSequence so the first step's actions are already observed.
    /// The story dialog filter accepts only dialogs for this match's level on the "MatchGameScreen"
    /// screen.
    /// </summary>
    public void Init(Match3.GameBoard _gameBoard)
    {
        base.Init();

        gameBoard = _gameBoard;

        EventManager.AddListener<PerformMoveEvent>(OnPerformMove);
        EventManager.AddListener<MoveCompletedEvent>(OnMoveCompleted);
        EventManager.AddListener<ColorBombTappedEvent>(OnColorBombTapped);
        EventManager.AddListener<SkillChargedEvent>(OnSkillCharged);
        EventManager.AddListener<SkillActivatedEvent>(OnSkillActivated);
        
        ProcessSequence();

        ShowActiveStoryDialog(dialogData => (dialogData.LevelNum == MenuSystem.Menu<MatchGameScreen>.Instance.LevelNum) && (dialogData.Screen == "MatchGameScreen"));

    }

    /// <summary>
    /// Each handler checks this, so steps that belong to another level never react to this match's
    /// events.
    /// </summary>
    private bool IsCurrentLevel()
    {
        return MenuSystem.Menu<MatchGameScreen>.Instance.LevelNum == gamestate.Tutorial.GetCurrentSequenceLevelNum();
    }
    #endregion

    /// <summary>
    /// Fakes a filling health bar: each frame it adds 1% of MaxHealth, cast down to an int, and
    /// wraps back to the real value before reaching the maximum. For example, MaxHealth 250 gives
    /// an increment of 2, so 100 shows 102, 104, … up to 248, then 100 again. With MaxHealth below
    /// 100 the increment is 0.
    /// </summary>
    private IEnumerator PatientHealthFillLoop()
    {
        patientHealthFilling = true;

        Patient patient = MenuSystem.Menu<MatchGameScreen>.Instance.Patient;

        int incrementAmt = (int)(patient.MaxHealth * 0.01f);
        int curHp = patient.Health;
        int maxHp = patient.MaxHealth;
        int curValue = curHp;

        while (patientHealthFilling)
        {
            curValue += incrementAmt;

            if (curValue >= maxHp)
            {
                // Wrapping to the starting value, not to zero, means the bar only ever moves
                // between the real health and just under max.
                curValue = curHp;
                patient.SetHealth(curHp, maxHp);
            }
            else
            {
                patient.SetHealth(curValue, maxHp);
            }

            yield return null;
        }

        // Runs once after the flag is cleared and writes patient.Health back to the bar.
        patient.SetHealth(patient.Health, maxHp);

    }

    /// <summary>
    /// Puts the pointer at the lower edge of the tile and keeps its own z. For example, a tile at y
    /// 3.0 with TileHeight 1.0 puts the pointer at y 2.5.
    /// </summary>
    private void MovePointerToTile(GameObject pointer, int tileIndex)
    {
        Vector2 pointerPos = gameBoard.tilePositions[tileIndex];
        pointerPos.y -= gameBoard.TileHeight * 0.5f;
        pointer.transform.position = new Vector3(pointerPos.x, pointerPos.y, pointer.transform.position.z);
    }

    /// <summary>
    /// It stops early outside the tutorial or on another level's step. DeactivateHighlights runs
    /// before the switch so aids from the previous step never stay on screen.
    /// </summary>
    protected override void ProcessSequence()
    {
        if (!gamestate.Tutorial.IsTutorialActive())
        {
            return;
        }

        if (!IsCurrentLevel())
        {
            return;
        }

        DeactivateHighlights();

        switch (curSequence)
        {
            case "MatchBlocksIntro":
                MenuSystem.Menu<MatchGameScreen>.Instance.EnablePauseButton(false);
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardSwipePointer, focusBlocks[0]);
                // The swipe tween is built from the pointer's position when it is first enabled,
                // so Reset must run after the move and before SetActive for the swipe to start
                // from the new tile.
                boardSwipePointer.GetComponent<PointerSwipe>().Reset();
                boardSwipePointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, -175), false);
                break;

            // The tooltip's close callback undoes every part of this step: it hides the highlight,
            // stops the fill loop, swaps the animator trigger, lowers the HUD canvas and clears
            // gameBoard.tutorialBusy.
            case "HealPatientIntro":
                healPatientIntroHighlight.SetActive(true);
                FocusCanvas(hudCanvas, 26);
                healthBarAnimator.SetTrigger("TutorialHighlight");
                // The coroutine keeps running until the callback or OnGameEnd clears
                // patientHealthFilling.
                BetterCoroutines.Start(PatientHealthFillLoop());
                ShowTutorialTooltips(new Vector3(0, 175), true, () =>
                {
                    healPatientIntroHighlight.SetActive(false);
                    patientHealthFilling = false;                    
                    // The highlight trigger is reset first so that, if it is still pending, it
                    // cannot fire after the idle trigger.
                    healthBarAnimator.ResetTrigger("TutorialHighlight");
                    healthBarAnimator.SetTrigger("TutorialIdle");
                    ResetCanvas(hudCanvas);
                    gameBoard.tutorialBusy = false;
                });
                break;

            case "PuzzleGoalsIntro":
                puzzleGoalsIntroHighlight.SetActive(true);
                FocusCanvas(goalsCanvas, 26);
                ShowTutorialTooltips(new Vector3(0, 175), true, () =>
                {
                    puzzleGoalsIntroHighlight.SetActive(false);
                    ResetCanvas(goalsCanvas);
                    gameBoard.tutorialBusy = false;
                });
                break;

            // This step has no pointer. Its tooltip closes in OnPerformMove and the step advances
            // in OnMoveCompleted.
            case "ColorBombIntro":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                ShowTutorialTooltips(new Vector3(0, 150), false, null);
                break;

            case "ColorBombActivate":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardTapPointer, focusBlocks[0]);
                boardTapPointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, 150), false, null);
                break;

            case "SkillIntro":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardLookAtPointer, focusBlocks[0]);
                boardLookAtPointer.GetComponent<Bounce>().Reset();
                boardLookAtPointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, -650), true, () =>
                {
                    gameBoard.ResetBlocks(0.5f);
                    boardLookAtPointer.SetActive(false);
                });
                break;

            // tutorialBusy is set at once, and the highlight and tooltip appear after a one-second
            // delay. The step advances in OnSkillCharged only when the RowBomb skill charges.
            case "SkillCharging":
                gameBoard.tutorialBusy = true;

                this.YieldedAction(() =>
                {
                    skillChargingHighlight.SetActive(true);
                    FocusCanvas(doctorsCanvas, 26);
                    ShowTutorialTooltips(new Vector3(0, -600), true, () =>
                    {
                        skillChargingHighlight.SetActive(false);
                        ResetCanvas(doctorsCanvas);
                    });
                }, 1f);
                break;

            case "SkillReady":
                gameBoard.tutorialBusy = true;

                this.YieldedAction(() =>
                {
                    // The step may change during the one-second delay, so a late callback must not
                    // show the highlight for a step that has already passed.
                    if (curSequence != "SkillReady")
                    {
                        return;
                    }

                    skillReadyHighlight.SetActive(true);
                    FocusCanvas(doctorsCanvas, 26);
                    ShowTutorialTooltips(new Vector3(0, 650), false, null);
                }, 1f);

                break;

            case "SkillActivate":
                // Closes the SkillReady tooltip, which had no close callback. The booster cancel
                // button stays hidden until OnMoveCompleted shows it again.
                tutorialTooltip.Close();

                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardTapPointer, focusBlocks[0]);
                boardTapPointer.SetActive(true);
                MenuSystem.Menu<MatchGameScreen>.Instance.ingameBoosterPanelCancelButton.SetActive(false);
                break;

            case "SkillReminder":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                ShowTutorialTooltips(new Vector3(0, -550), true, () =>
                {
                    gameBoard.ResetBlocks(0.5f);
                });
                break;

            case "BandageIntro":
                // Dialog-only intro steps move to the next step as soon as their dialogs finish.
                ShowTutorialDialogs(ContinueNextStep);                    
                break;

            case "BandageMechanic":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                ShowTutorialTooltips(new Vector3(0, 150), true, () =>
                {
                    gameBoard.ResetBlocks(0.5f);
                });
                break;

            case "CollectionIntro":
                ShowTutorialDialogs(ContinueNextStep);                    
                break;

            case "CollectionMechanic":
                {
                    focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                    gameBoard.FocusBlocks(focusBlocks, 0.5f);
                    // The first focus index is reused as the exit column. The array is captured by
                    // the close callback, so the same exits are turned off again. The braces keep
                    // exitColumns local to this case.
                    int[] exitColumns = new int[] { focusBlocks[0] };
                    gameBoard.HighlightBottomExits(exitColumns, true);
                    ShowTutorialTooltips(new Vector3(0, 250), true, () => {
                        gameBoard.ResetBlocks(0.5f);
                        gameBoard.HighlightBottomExits(exitColumns, false);
                    });
                }
                break;

            case "SwitchSkillIntro":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardLookAtPointer, focusBlocks[0]);
                boardLookAtPointer.GetComponent<Bounce>().Reset();
                boardLookAtPointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, 190), true, () =>
                {
                    gameBoard.ResetBlocks(0.5f);
                    boardLookAtPointer.SetActive(false);
                });
                break;

            case "SwitchSkillReady":
                switchSkillReadyHighlight.SetActive(true);
                FocusCanvas(doctorsCanvas, 26);
                ShowTutorialTooltips(new Vector3(0, 650), false, null);
                break;

            case "SwitchSkillActivate":
                // Targets the first collectable tile and the index after it as the swipe pair. For
                // example, a collectable at index 17 focuses 17 and 18, and the pointer sits on
                // 17.
                List<Match3.Tile> tempTiles = gameBoard.GetCollectables();
                int tileIndex = gameBoard.GetIndex(tempTiles[0].x, tempTiles[0].y);
                List<int> tempBlocks = new List<int>() { tileIndex, tileIndex + 1 };
                gameBoard.FocusBlocks(tempBlocks, 0.5f);
                MovePointerToTile(boardSwipePointer, tempBlocks[0]);
                boardSwipePointer.GetComponent<PointerSwipe>().Reset();
                boardSwipePointer.SetActive(true);
                MenuSystem.Menu<MatchGameScreen>.Instance.ingameBoosterPanelCancelButton.SetActive(false);
                ShowTutorialTooltips(new Vector3(0, -235), false);
                break;

            case "GachaTokenIntro":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardLookAtPointer, focusBlocks[0]);
                boardLookAtPointer.GetComponent<Bounce>().Reset();
                boardLookAtPointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, 330), true, () =>
                {
                    gameBoard.ResetBlocks(0.5f);
                    boardLookAtPointer.SetActive(false);
                });
                break;

            case "IceIntro":
                ShowTutorialDialogs(ContinueNextStep);                    
                break;

            case "IceMechanic":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                MovePointerToTile(boardSwipePointer, focusBlocks[0]);
                boardSwipePointer.GetComponent<PointerSwipe>().Reset();
                boardSwipePointer.SetActive(true);
                ShowTutorialTooltips(new Vector3(0, 150), false);
                break;

            case "VirusIntro":
                ShowTutorialDialogs(ContinueNextStep);                    
                break;

            case "VirusMechanic":
                focusBlocks = gamestate.Tutorial.GetTilePositionsToFocus(curSequence);
                gameBoard.FocusBlocks(focusBlocks, 0.5f);
                ShowTutorialTooltips(new Vector3(0, 150), true, () =>
                {                    
                    gameBoard.ResetBlocks(0.5f);
                });
                break;
        }
    }    

    /// <summary>
    /// Fires when the player starts a move. For swipe-teaching steps it removes focus, the tooltip
    /// and the pointer at once, while advancing waits for OnMoveCompleted or OnGameEnd.
    /// </summary>
    private void OnPerformMove(PerformMoveEvent e, object target)
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        switch (curSequence)
        {
            case "MatchBlocksIntro":
            // IceMechanic shares this clean-up but does not appear in OnMoveCompleted, so it only
            // advances when the match is won.
            case "IceMechanic":
                gameBoard.ResetBlocks(0.5f);
                tutorialTooltip.Close();
                boardSwipePointer.SetActive(false);
                break;

            case "ColorBombIntro":
                gameBoard.ResetBlocks(0.5f);
                tutorialTooltip.Close();
                break;
        }
    }

    private void OnMoveCompleted(MoveCompletedEvent e, object target)
    {
        if (!IsCurrentLevel())
        {
            return;
        }
        
        switch (curSequence)
        {
            case "MatchBlocksIntro":
            case "SkillIntro":
            case "ColorBombIntro":
                ContinueNextStep();
                break;

            // Here the move completion only tidies up the board and shows the cancel button again;
            // the step itself advances in OnGameEnd.
            case "SkillActivate":
                gameBoard.ResetBlocks(0.5f);
                boardTapPointer.SetActive(false);
                MenuSystem.Menu<MatchGameScreen>.Instance.ingameBoosterPanelCancelButton.SetActive(true);
                break;

            case "SwitchSkillActivate":
                gameBoard.ResetBlocks(0.5f);
                tutorialTooltip.Close();
                boardSwipePointer.SetActive(false);
                MenuSystem.Menu<MatchGameScreen>.Instance.ingameBoosterPanelCancelButton.SetActive(true);
                break;
        }
    }

    private void OnColorBombTapped(ColorBombTappedEvent e, object target)
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        // Only the ColorBombActivate step reacts; the step advances when the match is won.
        if (curSequence == "ColorBombActivate")
        {
            gameBoard.ResetBlocks(0.5f);
            tutorialTooltip.Close();
            boardTapPointer.SetActive(false);
        }
    }

    /// <summary>
    /// A charged skill advances the step only if it is the booster type that step teaches; any
    /// other type is ignored.
    /// </summary>
    private void OnSkillCharged(SkillChargedEvent e, object target)
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        switch(curSequence)
        {
            case "SkillCharging":
                if(e.BoosterType == Match3.BoosterType.RowBomb) 
                {
                    ContinueNextStep();
                }
                break;

            case "SwitchSkillIntro":
                if (e.BoosterType == Match3.BoosterType.Switch)
                {
                    ContinueNextStep();
                }
                break;
        }
    }

    private void OnSkillActivated(SkillActivatedEvent e, object target)
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        switch(curSequence)
        {
            // Using the highlighted skill ends the step: it hides the highlight, lowers the
            // doctors canvas and moves on.
            case "SkillReady":
                skillReadyHighlight.SetActive(false);
                ResetCanvas(doctorsCanvas);
                ContinueNextStep();
                break;
            case "SwitchSkillReady":
                switchSkillReadyHighlight.SetActive(false);
                ResetCanvas(doctorsCanvas);
                ContinueNextStep();
                break;
        }
    }

    /// <summary>
    /// On a win, the saga map story dialog for this level is queued before the level check, so it
    /// is queued even when no tutorial step belongs to this match. The queued sequence is played
    /// later by SagaMapScreenTutorialView.
    /// </summary>
    public void OnGameEnd(PuzzleResult puzzleResult, Action exitMatchCommand = null, Action openHubCommand = null)
    {
        // A level that ends with HealPatientIntro's tooltip open stops its health fill too.
        patientHealthFilling = false;

        if (puzzleResult == PuzzleResult.Win)
        {
            var (levelSequence, dialogData) = gamestate.Tutorial.GetActiveStoryDialog(storyData => (storyData.LevelNum == MenuSystem.Menu<MatchGameScreen>.Instance.LevelNum) && (storyData.Screen == "SagaMapScreen"));
            // A dialog with no descriptions is not queued.
            if (dialogData != null && dialogData.DialogDescriptions.Count > 0)
            {
                gamestate.ExecuteCommand(new CommandApi.SetQueuedSagaMapStorySequence(levelSequence));
            }
        }

        if (!IsCurrentLevel())
        {
            return;
        }

        // The listed steps end with the match: a win advances them and any other result rolls them
        // back. The remaining steps roll back only on a Loss, and a win leaves them unchanged.
        switch (curSequence)
        {
            case "HealPatientIntro":
            case "PuzzleGoalsIntro":
            case "ColorBombActivate":
            case "SkillActivate":
            case "SkillReminder":
            case "CollectionMechanic":
            case "BandageMechanic":
            case "SwitchSkillActivate":
            case "GachaTokenIntro":
            case "IceMechanic":
            case "VirusMechanic":
                if (puzzleResult == PuzzleResult.Win)
                {
                    AdvanceStep();
                }
                else
                {
                    RollbackToKeyStepIfNeeded();
                }
                break;

            default:
                if (puzzleResult == PuzzleResult.Loss)
                {
                    RollbackToKeyStepIfNeeded();
                }
                break;
        }
    }

    #region Helpers
    /// <summary>
    /// Hides all three pointers and all five highlights; canvases and focused tiles are left as
    /// they are.
    /// </summary>
    private void DeactivateHighlights()
    {
        boardSwipePointer.SetActive(false);
        boardTapPointer.SetActive(false);
        boardLookAtPointer.SetActive(false);
        healPatientIntroHighlight.SetActive(false);
        puzzleGoalsIntroHighlight.SetActive(false);
        skillChargingHighlight.SetActive(false);
        skillReadyHighlight.SetActive(false);
        switchSkillReadyHighlight.SetActive(false);
    }

    public void AbortTutorial()
    {
        // Restores only the pointers, highlights and tooltip; any lifted canvas or focused tile is
        // not reset here.
        RestoreMatchScreen();
    }

    private void RestoreMatchScreen()
    {
        DeactivateHighlights();
        tutorialTooltip.Reset();
        tutorialTooltip.Close();        
    }
    #endregion
}
