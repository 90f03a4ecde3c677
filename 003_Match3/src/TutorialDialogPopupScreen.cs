using System;
using System.Collections.Generic;
using MenuSystem;
using UnityEngine;

/// <summary>
/// Popup that plays a list of tutorial or story dialog lines in its DoctorDialog. When the dialog
/// ends (last line or skip) the popup closes first and then runs the caller's close action, so that
/// action may open the next dialog.
/// </summary>
public class TutorialDialogPopupScreen : GamePopup<TutorialDialogPopupScreen>
{
    [SerializeField] private DoctorDialog _dialog;

    private Action _onCloseAction;

    public static void Show(List<List<string>> descriptions, bool showContinueButton, Action onClose)
    {
        Open();
        Instance._onCloseAction = onClose;
        Instance._dialog.Show(descriptions, showContinueButton, Instance.OnDialogClosed);
    }

    private void OnDialogClosed()
    {
        var tempAction = _onCloseAction;
        _onCloseAction = null;
        Close();

        if (tempAction != null)
        {
            tempAction();
        }
    }

    /// <summary>
    /// Back does nothing: the lines are left by reading on or skipping.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    protected override void OnOkButtonClicked()
    {
        _dialog.OnClickContinue();
    }

    protected override void OnNoButtonClicked()
    {
    }

    protected override void OnCloseButtonClicked()
    {
        _dialog.OnClickSkip();
    }
}
