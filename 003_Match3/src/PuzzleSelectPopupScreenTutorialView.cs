/*
 * Runs the doctor-upgrade tutorial steps on the puzzle select popup, but only when the current
 * sequence belongs to the popup's level. The intro step forces the upgrade mark on "Doctor_001"
 * and moves on after its dialogs. The next step lifts that doctor's canvas with a tooltip whose
 * close callback removes the forced mark, lowers the canvas and advances the step.
 */
using UnityEngine;
using GameServer;

public class PuzzleSelectPopupScreenTutorialView : BaseTutorialView
{

    #region API

    public override void Init()
    {
        base.Init();

        ProcessSequence();

        ShowActiveStoryDialog(dialogData => (dialogData.LevelNum == MenuSystem.Menu<PuzzleSelectPopupScreen>.Instance.LevelNum) && (dialogData.Screen == "PuzzleSelectPopupScreen"));

    }

    private bool IsCurrentLevel()
    {
        return MenuSystem.Menu<PuzzleSelectPopupScreen>.Instance.LevelNum == gamestate.Tutorial.GetCurrentSequenceLevelNum();
    }

    #endregion

    protected override void ProcessSequence()
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        switch (curSequence)
        {
            case "DoctorUpgradeIntro":
                MenuSystem.Menu<PuzzleSelectPopupScreen>.Instance.ForceUpgradeAvailable("Doctor_001", true);
                ShowTutorialDialogs(ContinueNextStep);
                break;

            case "DoctorUpgradeTapProfile":
                Canvas doctorCanvas = MenuSystem.Menu<PuzzleSelectPopupScreen>.Instance.GetDoctorCanvas("Doctor_001");
                // Sort order 26 is the same focus order the match tutorial uses for its
                // highlighted canvases.
                FocusCanvas(doctorCanvas, sortOrder: 26);
                ShowTutorialTooltips(new Vector3(0, -700), false, () =>
                {
                    MenuSystem.Menu<PuzzleSelectPopupScreen>.Instance.ForceUpgradeAvailable("Doctor_001", false);
                    ResetCanvas(doctorCanvas);
                    // AdvanceStep runs only after the forced mark and canvas are undone, so the
                    // next step starts from the popup's normal state.
                    AdvanceStep();
                });
                break;
        }
    }

    #region Overridden Methods

    /// <summary>
    /// Closing the popup during the tap-profile step also closes its tooltip.
    /// </summary>
    protected override void OnClose()
    {
        if (!IsCurrentLevel())
        {
            return;
        }

        switch (curSequence)
        {
            case "DoctorUpgradeTapProfile":
                tutorialTooltip.Close();
                break;
        }
    }

    #endregion
}
