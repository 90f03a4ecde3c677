/*
 * Runs the doctor-upgrade tutorial on the doctor profile popup, and Init processes the current
 * sequence at once. The upgrade step offers a free upgrade with a tooltip; closing it advances and
 * reprocesses, and OnUpgradeComplete closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using MenuSystem;

public class DoctorProfilePopupScreenTutorialView : BaseTutorialView
{
    [SerializeField]
    private Canvas _doctorsCanvas;

    public override void Init()
    {
        base.Init();
        ProcessSequence();
    }

    protected override void ProcessSequence()
    {
        switch (curSequence)
        {
            case "DoctorUpgradeDoUpgrade":
                Menu<DoctorProfilePopupScreen>.Instance.ShowFreeUpgrade();
                ShowTutorialTooltips(new Vector3(0, -45, 0),false, () => ContinueNextStep());
                break;

            case "DoctorUpgradeSummarize":
                // The summary dialogs appear 2.5 seconds later, and closing them advances without
                // reprocessing.
                YieldedAction(() =>
                {
                    ShowTutorialDialogs(AdvanceStep);
                }, 2.5f); break;
            default: break;
        }
    }

    public void OnUpgradeComplete()
    {
        switch (curSequence)
        {
            case "DoctorUpgradeDoUpgrade": tutorialTooltip.Close(); break;
            default: break;
        }
    }

    protected override void OnClose()
    {
    }
}
