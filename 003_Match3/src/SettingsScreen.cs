using MenuSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings popup opened as the match's pause menu: music and sound effect toggles that follow the
/// saved audio settings, resume (closes the popup) and abandon (closes it and aborts the match).
/// Game time stands still while it is open, so the level under it does not move.
/// </summary>
public class SettingsScreen : GamePopup<SettingsScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private Toggle _musicToggle;
    [SerializeField] private Toggle _soundFxToggle;

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }

    protected override void Awake()
    {
        base.Awake();

        _musicToggle.onValueChanged.AddListener(isOn => AudioSettings.Music.Set(isOn));
        _soundFxToggle.onValueChanged.AddListener(isOn => AudioSettings.SoundFx.Set(isOn));
    }

    public static void ShowAsPauseMenu()
    {
        Time.timeScale = 0;
        Open();
    }

    /// <summary>
    /// The toggles show the saved settings; setting a toggle to the saved value changes nothing.
    /// </summary>
    protected override void OnOpen()
    {
        base.OnOpen();

        _musicToggle.isOn = AudioSettings.Music.IsEnabled;
        _soundFxToggle.isOn = AudioSettings.SoundFx.IsEnabled;

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpOpenHud.Play();
    }

    protected override void OnClose()
    {
        base.OnClose();

        Time.timeScale = 1;
        Singleton<AudioManager>.Instance.Events.hubScreen.popUpCloseHud.Play();
    }

    public void OnResumeButtonPressed()
    {
        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonBack.Play();
        Close();
    }

    /// <summary>
    /// The popup closes first, since aborting ends the match and moves on to the results screen.
    /// </summary>
    public void OnAbandonButtonPressed()
    {
        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonConfirm.Play();
        Close();
        Menu<MatchGameScreen>.Instance.AbortGame();
    }

    public override void OnBackPressed()
    {
        OnResumeButtonPressed();
    }

    protected override void OnOkButtonClicked()
    {
        OnResumeButtonPressed();
    }

    protected override void OnNoButtonClicked()
    {
    }

    protected override void OnCloseButtonClicked()
    {
        OnResumeButtonPressed();
    }
}
