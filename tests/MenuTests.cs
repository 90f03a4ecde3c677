/*
 * Shared driver for the menu tests, also used through using static by other test classes. Api
 * reads the game-state API from the current GameServerManager instance. Frames advances the player
 * one frame at a time. Find, Tap and Text address a view's children by path and fail with a
 * message naming the missing path. BootPastIntro boots from a data folder, steps through the intro
 * dialog, and can tap debug-screen buttons before a test begins. The tests set shared globals:
 * Input.keysDown, the frozen server time, the clipboard and the save file under the data folder.
 */
using System;
using System.IO;
using GameServer;
using Host;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menus from the host's boot: taps are onClick.Invoke() on the views' buttons, frames run as
/// the player runs them.
/// </summary>
public class MenuTests : GameRunTests
{
    /// <summary>
    /// Fetched on every access, so after a reboot it reaches the new instance rather than a held
    /// one.
    /// </summary>
    internal static GameServerManager.GameStateApi Api { get { return GameServerManager.Instance.GetGameStateApi(); } }

    /// <summary>
    /// n of zero or less runs no frame. Elsewhere these tests count 60 frames as one second.
    /// </summary>
    internal static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Player.Frame();
        }
    }

    /// <summary>
    /// The path is relative to root and separated by slashes. The assertion gives a named failure
    /// instead of a null reference later.
    /// </summary>
    internal static Transform Find(Component root, string path)
    {
        Transform t = root.transform.Find(path);
        Assert.True(t != null, "no " + path + " under " + root.name);
        return t;
    }

    internal static void Tap(Component root, string path)
    {
        // Invoking onClick runs the listeners without a raycast and regardless of interactable, so
        // a test that cares whether a button is usable checks interactable itself.
        Find(root, path).GetComponent<Button>().onClick.Invoke();
    }

    internal static string Text(Component root, string path)
    {
        // TMP_Text covers both UI and world-space TextMeshPro texts.
        return Find(root, path).GetComponent<TMP_Text>().text;
    }

    /// <summary>
    /// Looked up on each use, under the menu manager's current instance.
    /// </summary>
    static Transform TopBar { get { return MenuManager.Instance.transform.Find("TopBar"); } }

    // Boots, then reads the saga map tutorial's intro to its end (a new player's first sight);
    // then taps the debug screen's buttons named, if any.
    internal static void BootPastIntro(string persistentData, params string[] debugButtons)
    {
        BootTests.Boot(persistentData);
        // After two frames the intro dialog is showing;
        // TheSagaMapOpensFirstWithTheTutorialIntroOverIt checks the same point.
        Frames(2);
        var dialog = TutorialDialogPopupScreen.Instance;
        // Taps Continue until the dialog closes itself, however many lines the intro has.
        while (dialog.isShown)
        {
            Tap(dialog, "ContinueButton");
        }
        // The debug screen is reached from the map's button, and its buttons are tapped in the
        // order given before it is closed.
        if (debugButtons.Length > 0)
        {
            Tap(SagaMapScreen.Instance, "DebugButton");
            foreach (string button in debugButtons)
            {
                Tap(DebugScreen.Instance, button);
            }
            Tap(DebugScreen.Instance, "CloseButton");
        }
        // One more frame lets the views react to the closed dialog and any debug changes.
        Frames(1);
    }

    [Fact]
    public void TheSagaMapOpensFirstWithTheTutorialIntroOverIt()
    {
        BootTests.Boot(data);
        Frames(2);

        Assert.True(SagaMapScreen.Instance.isShown && SagaMapScreen.Instance.gameObject.activeInHierarchy);
        // On a new player's map only level 1 is open.
        Assert.True(Find(SagaMapScreen.Instance, "Levels/Level1").GetComponent<Button>().interactable);
        Assert.False(Find(SagaMapScreen.Instance, "Levels/Level2").GetComponent<Button>().interactable);
        // A white label marks the selected tab of the bottom panel.
        Assert.Equal(Color.white, Find(BottomPanelWidget.Instance, "SagaMapButton/Label").GetComponent<TMP_Text>().color);
        Assert.Equal("Map", Text(BottomPanelWidget.Instance, "SagaMapButton/Label"));
        Assert.True(TopBar.gameObject.activeSelf);

        var dialog = TutorialDialogPopupScreen.Instance;
        Assert.True(dialog.isShown);
        Assert.Equal("Welcome to the hospital! Patients are waiting.", Text(dialog, "Dialog/ChatBubble/Description"));
        Tap(dialog, "ContinueButton");
        Assert.Equal("Tap the first level on the map to start.", Text(dialog, "Dialog/ChatBubble/Description"));
        Tap(dialog, "ContinueButton");

        Assert.False(dialog.isShown);
        // Closing the intro hands over to the next tutorial sequence.
        Assert.Equal("MatchBlocksIntro", Api.Tutorial.GetCurrentSequenceName());
    }

    [Fact]
    public void TheBottomPanelOpensTheHospitalAndTheMapComesBack()
    {
        BootPastIntro(data);
        var bottom = BottomPanelWidget.Instance;

        Tap(bottom, "HospitalButton");
        Assert.False(HospitalScreen.Instance.isShown);   // after the punch tween
        // Ten frames are enough for the hospital to finish opening after the punch tween.
        Frames(10);
        Assert.True(HospitalScreen.Instance.gameObject.activeInHierarchy);
        Assert.False(SagaMapScreen.Instance.gameObject.activeInHierarchy);
        Assert.Equal(Color.white, Find(bottom, "HospitalButton/Label").GetComponent<TMP_Text>().color);
        // Only the selected tab's label is white.
        Assert.NotEqual(Color.white, Find(bottom, "SagaMapButton/Label").GetComponent<TMP_Text>().color);

        Tap(bottom, "SagaMapButton");
        Frames(10);
        Assert.False(HospitalScreen.Instance.isShown);
        Assert.True(SagaMapScreen.Instance.gameObject.activeInHierarchy);
        Assert.Equal(Color.white, Find(bottom, "SagaMapButton/Label").GetComponent<TMP_Text>().color);

        // The hospital's OK and the back key both leave it for the map, whose button is highlighted again.
        Tap(bottom, "HospitalButton");
        Frames(10);
        Tap(HospitalScreen.Instance, "OkButton");
        Assert.True(SagaMapScreen.Instance.gameObject.activeInHierarchy);
        Assert.Equal(Color.white, Find(bottom, "SagaMapButton/Label").GetComponent<TMP_Text>().color);
        // Opened directly, then closed by Escape on the next frame, which returns to the map.
        HospitalScreen.Show();
        Input.keysDown.Add(KeyCode.Escape);
        Frames(1);
        Assert.False(HospitalScreen.Instance.isShown);
        Assert.True(SagaMapScreen.Instance.isShown);
    }

    [Fact]
    public void AGenericPopupRunsItsActionsAndResetsOnClose()
    {
        BootPastIntro(data);
        var popup = GenericPopupScreen.Instance;
        int ok = 0, no = 0, closed = 0;

        // The No button and the texts and actions are set before Show, and Show uses them.
        GamePopup<GenericPopupScreen>.EnableNoButton(true);
        GenericPopupScreen.SetOkButtonText("Sure");
        GenericPopupScreen.SetOnOKAction(() => ok++);
        GenericPopupScreen.SetOnCloseAction(() => closed++);
        GenericPopupScreen.Show("Title", "Message");
        Assert.True(popup.isShown && popup.GetCanvas().sortingOrder > SagaMapScreen.Instance.GetCanvas().sortingOrder);
        Assert.True(Find(popup, "NoButton").gameObject.activeSelf);
        Assert.Equal("Sure", Text(popup, "OkButton/Label"));

        Tap(popup, "OkButton");
        Assert.Equal(1, ok);
        Assert.Equal(1, closed);
        Assert.False(popup.isShown);
        // After closing, the label is back to "OK" and No is hidden: the popup clears its settings
        // when it closes.
        Assert.Equal("OK", Text(popup, "OkButton/Label"));
        Assert.False(Find(popup, "NoButton").gameObject.activeSelf);

        // No runs its own action and not a former OK's; an empty title hides the header.
        GamePopup<GenericPopupScreen>.EnableNoButton(true);
        GenericPopupScreen.SetOnNoAction(() => no++);
        GenericPopupScreen.Show("", "Message");
        Assert.False(Find(popup, "Header").gameObject.activeSelf);
        Tap(popup, "NoButton");
        // ok and closed stay at 1 because the earlier actions were cleared on close, so only the
        // new No action runs.
        Assert.Equal(1, ok);
        Assert.Equal(1, no);
        Assert.Equal(1, closed);

        // The back key closes the popup on top and leaves the map.
        GenericPopupScreen.Show("Title", "Message");
        // Only the topmost popup closes; the map below stays shown.
        Input.keysDown.Add(KeyCode.Escape);
        Frames(1);
        Assert.False(popup.isShown);
        Assert.True(SagaMapScreen.Instance.isShown);
    }

    [Fact]
    public void TheEnergyHeaderCountsDownAndRefillsFromServerTime()
    {
        var start = new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc);
        // Server time stays fixed at start until the outer using ends, so refill arithmetic
        // depends only on the times given here.
        using (new ServerTime.FreezeGun(start))
        {
            BootPastIntro(data);
            Transform energy = TopBar.Find("Energy");
            Assert.Equal("5/5", Text(energy, "Text"));
            Assert.Equal("", Text(energy, "Timer"));

            // Energy drops from 5/5 to 3/5.
            Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(StaticCurrencies.Energy, -2));
            // 61 frames is just over a second, giving the header a refresh.
            Frames(61);
            Assert.Equal("3/5", Text(energy, "Text"));
            Assert.Equal("Not enough energy! Next in 10:00", Text(energy, "Timer"));
            // Two missing energy at 600 s each makes 1200 s to full.
            Assert.Equal(2 * 600, Match3.EnergySystem.GetTimeInSecondsUntilMax());

            // 601 s is past one 600 s refill, so 4/5.
            using (new ServerTime.FreezeGun(start.AddSeconds(601)))
            {
                Frames(61);
                Assert.Equal(4, Api.Energy.GetCurrentEnergyCount());
                Assert.Equal("4/5", Text(energy, "Text"));
                Assert.Equal("Not enough energy! Next in 10:00", Text(energy, "Timer"));
            }
            // 1901 s is past the 1200 s needed, so full: 5/5, and the timer is blank.
            using (new ServerTime.FreezeGun(start.AddSeconds(601 + 1300)))
            {
                Frames(61);
                Assert.Equal(5, Api.Energy.GetCurrentEnergyCount());
                Assert.Equal("5/5", Text(energy, "Text"));
                Assert.Equal("", Text(energy, "Timer"));
            }
        }
    }

    [Fact]
    public void TheCurrencyHeaderFollowsTheBalanceAndExplainsItself()
    {
        BootPastIntro(data);
        Transform regular = TopBar.Find("Regular");
        int balance = Api.Currency.GetBalance(StaticCurrencies.Regular);
        Assert.Equal(balance.ToString(), Text(regular, "Text"));

        Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(StaticCurrencies.Regular, 250));
        // Checked without running a frame, so the header follows the balance at once.
        Assert.Equal((balance + 250).ToString(), Text(regular, "Text"));

        // The header itself is the button that opens the explanation popup.
        regular.GetComponent<Button>().onClick.Invoke();
        Assert.True(GenericPopupScreen.Instance.isShown);
        Assert.Equal("<sprite name=\"Regular\">", Text(GenericPopupScreen.Instance, "Header/Title"));
        Assert.Equal("Coins pay for doctor upgrades.", Text(GenericPopupScreen.Instance, "Message"));
    }

    [Fact]
    public void ThePlayerNameIsEditedAndATooLongOneIsCut()
    {
        BootPastIntro(data);
        Transform info = Find(SagaMapScreen.Instance, "UserInfo");
        Assert.Equal(Api.User.GetName(), Text(info, "PlayerName"));
        var input = Find(info, "NameInput").GetComponent<TMP_InputField>();
        Assert.False(input.gameObject.activeSelf);

        Tap(info, "PlayerName");
        Assert.True(input.gameObject.activeSelf);
        input.text = "Dr. Quinn";
        // Setting text doesn't raise onEndEdit, so it is invoked by hand, as the end of editing
        // would.
        input.onEndEdit.Invoke(input.text);
        Assert.False(input.gameObject.activeSelf);
        Assert.Equal("Dr. Quinn", Api.User.GetName());
        Assert.Equal("Dr. Quinn", Text(info, "PlayerName"));

        Tap(info, "PlayerName");
        input.text = "A name far longer than the twenty-four allowed";
        input.onEndEdit.Invoke(input.text);
        // Cut to 24 characters: "A name far longer than t" is exactly 24.
        Assert.Equal("A name far longer than t", Text(info, "PlayerName"));
        Assert.Equal("A name far longer than t", Api.User.GetName());
    }

    [Fact]
    public void EachDebugActionChangesTheServerStateAsNamed()
    {
        BootPastIntro(data);
        Tap(SagaMapScreen.Instance, "DebugButton");
        var debug = DebugScreen.Instance;
        Assert.True(debug.isShown && debug.gameObject.activeInHierarchy);
        // The device info text contains an id label.
        Assert.Contains("Kochava id: ", Text(debug, "DeviceInfo"));
        Tap(debug, "CopyDeviceInfoButton");
        Assert.Equal(Text(debug, "DeviceInfo"), GUIUtility.systemCopyBuffer);

        // Balances are taken before any debug change, so each button's effect is a difference from
        // them.
        var before = new CurrencyDict();
        foreach (string c in new[] { StaticCurrencies.Regular, StaticCurrencies.UpgradeA, StaticCurrencies.UpgradeB, StaticCurrencies.GachaToken, StaticCurrencies.Energy })
        {
            before[c] = Api.Currency.GetBalance(c);
        }
        // The expected energy below folds in this -3 applied directly, plus the button's +5.
        Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(StaticCurrencies.Energy, -3));
        foreach (string button in new[] { "AddRegularButton", "AddUpgradeAButton", "AddUpgradeBButton", "AddGachaTokenButton", "AddEnergyButton" })
        {
            Tap(debug, button);
        }
        Assert.Equal(before[StaticCurrencies.Regular] + 1000, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.Equal(before[StaticCurrencies.UpgradeA] + 100, Api.Currency.GetBalance(StaticCurrencies.UpgradeA));
        Assert.Equal(before[StaticCurrencies.UpgradeB] + 100, Api.Currency.GetBalance(StaticCurrencies.UpgradeB));
        Assert.Equal(before[StaticCurrencies.GachaToken] + 5, Api.Currency.GetBalance(StaticCurrencies.GachaToken));
        Assert.Equal(before[StaticCurrencies.Energy] - 3 + 5, Api.Currency.GetBalance(StaticCurrencies.Energy));

        Tap(debug, "SkipTutorialButton");
        Assert.True(Api.Tutorial.IsTutorialComplete());
        Tap(debug, "UnlockAllLevelsButton");
        Assert.Equal(Api.Puzzle.GetMaxLevel(), Api.Puzzle.GetNextLevel());
        Tap(debug, "GrantAllDoctorsButton");
        Assert.Equal(GameServerManager.Tuning.doctors.Doctors.Count, Api.Doctors.OwnedDoctors().Count);
        Tap(debug, "LevelUpAllDoctorsButton");
        Assert.All(Api.Doctors.OwnedDoctors(), id => Assert.True(Api.Doctors.IsDoctorAtMaxLevel(id)));

        Tap(debug, "ScreenshotModeButton");
        Assert.True(MenuManager.Instance.DebugScreenShotMode);
        Assert.False(TopBar.gameObject.activeSelf);
        // A second tap turns screenshot mode back off.
        Tap(debug, "ScreenshotModeButton");

        // After a data reset, one +1000 gives before+1000 again, so the reset restored the
        // starting Regular balance.
        Tap(debug, "ResetDataButton");
        Assert.False(Api.Tutorial.IsTutorialComplete());
        Tap(debug, "AddRegularButton");
        Assert.Equal(before[StaticCurrencies.Regular] + 1000, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.Equal(Api.Currency.GetBalance(StaticCurrencies.Regular).ToString(), Text(TopBar.Find("Regular"), "Text"));
        // After a little over a second, a tournament is active again on the reset data.
        Frames(61);
        Assert.NotNull(Api.Tournaments.GetActiveTournament());

        Tap(debug, "CloseButton");
        Assert.False(debug.isShown);
        Assert.True(SagaMapScreen.Instance.gameObject.activeInHierarchy);
        Assert.False(Find(SagaMapScreen.Instance, "Levels/Level2").GetComponent<Button>().interactable);
        Transform info = Find(SagaMapScreen.Instance, "UserInfo");
        Assert.Equal(Api.User.GetName(), Text(info, "PlayerName"));
        Tap(info, "PlayerName");
        var input = Find(info, "NameInput").GetComponent<TMP_InputField>();
        input.text = "Dr. Reset";
        input.onEndEdit.Invoke(input.text);
        // Pausing the application saves the state. The file holds the edited name and the Regular
        // balance, written with a space after the colon.
        Engine.SendToAll("OnApplicationPause", true);
        string saved = File.ReadAllText(Path.Combine(data, "server", "gamestate0.json"));
        Assert.Contains("Dr. Reset", saved);
        Assert.Contains("\"Regular\": " + Api.Currency.GetBalance(StaticCurrencies.Regular), saved);
    }

    [Fact]
    public void ALoggedErrorInADevBuildOpensThePopupAndCopyFillsTheClipboard()
    {
        BootPastIntro(data);
        // Cleared first, so the later clipboard check can't pass on earlier content.
        GUIUtility.systemCopyBuffer = "";

        // In a dev build a logged error opens the generic popup with an "Error" title and relabels
        // No as "Copy".
        Debug.LogError("Something broke");
        var popup = GenericPopupScreen.Instance;
        Assert.True(popup.isShown);
        Assert.Equal("Error", Text(popup, "Header/Title"));
        Assert.StartsWith("Something broke", Text(popup, "Message"));
        Assert.Equal("Copy", Text(popup, "NoButton/Label"));

        // Copy puts the message on the clipboard and closes the popup. Closing restores the label
        // to "No".
        Tap(popup, "NoButton");
        Assert.StartsWith("Something broke", GUIUtility.systemCopyBuffer);
        Assert.False(popup.isShown);
        Assert.Equal("No", Text(popup, "NoButton/Label"));
    }
}
