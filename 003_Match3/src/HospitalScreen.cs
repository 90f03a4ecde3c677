/*
 * A plain menu screen that opens on Show and goes back through OnBackPressed when OK is pressed;
 * the overrides only call their base versions.
 */
using MenuSystem;
using UnityEngine;

public class HospitalScreen : GameMenu<HospitalScreen>
{
    [SerializeField] private Canvas _uiCanvas = null;

    public override Canvas GetCanvas() => _uiCanvas;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnFirstOpen()
    {
        base.OnFirstOpen();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
    }

    protected override void OnClose()
    {
        base.OnClose();
    }

    protected override void OnRefresh()
    {
        base.OnRefresh();
    }

    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();
    }

    /**
     * Show hospital screen
     */
    public static void Show()
    {
        Open();
    }

    public void OnOkButtonPressed()
    {
        // OK uses the same path as the back button instead of closing the screen directly.
        OnBackPressed();
    }
}
