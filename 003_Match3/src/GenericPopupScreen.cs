/*
 * A single shared popup that shows an optional title and a message, with changeable OK and No
 * labels, OK, No and close callbacks, a background colour override and a forced top bar. Show
 * opens the popup and fills its text, and the static setters then write straight into the shared
 * Instance. Closing runs the close callback, puts back any cached top bar setting, then Reset
 * clears callbacks, colour and text and restores the localized labels. Any setup therefore lasts
 * for one opening only and must be redone after each Show.
 */
using System;
using MenuSystem;
using UnityEngine;
using UnityEngine.UI;

public class GenericPopupScreen : GamePopup<GenericPopupScreen>
{
    [SerializeField] private TMPro.TMP_Text title = null;
    [SerializeField] private TMPro.TMP_Text message = null;
    [SerializeField] private Image backgroundImage = null;
    [SerializeField] private TMPro.TMP_Text okText = default;
    [SerializeField] private TMPro.TMP_Text noText = default;

    private Action onCloseAction = default;
    private Action onOkAction = default;
    private Action onNoAction = default;
    private bool? cachedShowTopBar = default;
    private Color backgroundImageColor = default;

    protected override void Awake()
    {
        base.Awake();

        // Stores the colour set on the prefab so that Reset can undo SetBgImageColorOverride.
        backgroundImageColor = backgroundImage.color;
    }

    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();

        Show("", "This is a test message from OnEditorOpenAsRoot.\nThanks.");
    }

    public static void Show(string titleText, string messageText)
    {
        Open();
        // An empty or null title hides the whole title container, as with the editor test call
        // that passes "".
        Instance.title.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(titleText));
        Instance.title.text = titleText;
        Instance.message.text = messageText;
    }

    public static void SetOkButtonText(string text)
    {
        Instance.okText.text = text;
    }

    public static void SetNoButtonText(string text)
    {
        Instance.noText.text = text;
    }

    public static void SetOnOKAction(Action action)
    {
        Instance.onOkAction = action;
    }

    public static void SetOnNoAction(Action action)
    {
        Instance.onNoAction = action;
    }

    public static void SetOnCloseAction(Action action)
    {
        Instance.onCloseAction = action;
    }

    public static void SetBgImageColorOverride(Color color)
    {
        Instance.backgroundImage.color = color;
    }

    public static void ForceShowTopBar()
    {
        // Saves the previous value for OnClose to put back; calling this twice before closing
        // would cache true and lose the original.
        Instance.cachedShowTopBar = Instance.ShowTopBar;
        Instance.ShowTopBar = true;
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpOpenHud.Play();
    }

    protected override void OnClose()
    {
        base.OnClose();

        if (onCloseAction != null)
        {
            onCloseAction.Invoke();
        }

        // Only set when ForceShowTopBar ran during this opening.
        if (cachedShowTopBar != null)
        {
            Instance.ShowTopBar = cachedShowTopBar.Value;
            cachedShowTopBar = null;
        }

        // Runs after onCloseAction, so the close callback still sees the current title, message
        // and other callbacks.
        Reset();

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpCloseHud.Play();
    }

    protected override void Reset()
    {
        base.Reset();

        onCloseAction = null;
        onOkAction = null;
        onNoAction = null;
        backgroundImage.color = backgroundImageColor;
        Instance.title.text = "";
        Instance.message.text = "";
        okText.text = Loc.Get("OK_LABEL");
        noText.text = Loc.Get("NO_LABEL");
    }

    public override void OnBackPressed()
    {
        Close();
    }

    protected override void OnCloseButtonClicked()
    {
        Close();
    }

    protected override void OnOkButtonClicked()
    {
        // The callback is copied before Close because OnClose's Reset nulls onOkAction; it then
        // runs after onCloseAction, once the popup has closed.
        var tempAction = onOkAction;
        Close();

        if (tempAction != null)
        {
            tempAction();
        }
    }

    protected override void OnNoButtonClicked()
    {
        // Same ordering as OK: copied before Reset clears it, and invoked after the close
        // callback.
        var tempAction = onNoAction;
        Close();

        if (tempAction != null)
        {
            tempAction();
        }
    }

    public static GameObject GetMessageGO()
    {
        return Instance.message.gameObject;
    }

    //   Only use when you are absolutely certain about what you are doing
    public void ForceClose()
    {
        Close();
    }
}
