using System;
using dortelor.game;
using dortelor.tech;
using Match3;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Archon.SwissArmyLib.Coroutines;
using Archon.SwissArmyLib.Utils;
using Archon.SwissArmyLib.Async;
using MenuSystem;
using UnityEngine.Networking;

public class GameManager : PersistentSingleton<GameManager> {
    public RenderTexture screenshotRenderTexture;

    /// <summary>
    /// Two slots for player indices 0 and 1: the player and the bot opponent.
    /// </summary>
    List<string[]> playersLoadout = new List<string[]>(){ null, null };

    protected override void OnAwake()
    {
        EventManager.AddListener<GameEvents.GameServerReadyEvent>(OnGameServerReady);
        Init();
    }

    // Use this for initialization
    void Start ()
    {
        if (BuildConfig.IsDevBuild)
        {
            Application.logMessageReceived += HandleLog;
        }
    }

    protected override void OnDestroy()
    {
        if (BuildConfig.IsDevBuild)
        {
            Application.logMessageReceived -= HandleLog;
        }
        EventManager.RemoveListener<GameEvents.GameServerReadyEvent>(OnGameServerReady);
        BetterCoroutines.Stop(tournamentPollId);
        base.OnDestroy();
    }

    private void Init()
    {
    }

    private int tournamentPollId;

    private void OnGameServerReady(GameEvents.GameServerReadyEvent e, object target)
    {
        tournamentPollId = BetterCoroutines.Start(TournamentManager.Update(GameServerManager.Instance.GetGameStateApi(), () => EventManager.Raise(new GameEvents.TournamentCompletedEvent())));
    }

    //Copy the clipboardText string to the clipboard.
    private void CopyToClipboard(string text)
    {
        //Create a 'te' variable of type "TextEditor"
        var te = new TextEditor();

        //Set the text of the te object
        te.text = text;

        //Select all the text in the te obejct
        te.SelectAll();

        //Copy the text that was selected in the te object
        te.Copy();
    }

    private void ShowPopup(LogType type, string desc)
    {
        // Popup needs to have the no button active since we won't be closing popup with the original no button
        GamePopup<GenericPopupScreen>.EnableNoButton(true);

        // Rename the NO button to Copy
        GenericPopupScreen.SetNoButtonText("Copy");

        // Add custom event since there's no yes button
        GenericPopupScreen.SetOnNoAction(() => { CopyToClipboard(desc); });

        GenericPopupScreen.Show(type.ToString(), desc);
    }

    /// <summary>
    /// Dev-build hook: assert, error, exception and warning logs show a popup whose Copy button
    /// copies the message and stack trace.
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Messages containing any of the ignored substrings are dropped before any popup.
        foreach (var errorMessage in invalidErrors)
        {
            if (logString.Contains(errorMessage))
            {
                return;
            }
        }

        switch (type)
        {
            case LogType.Assert:
            case LogType.Error:
            case LogType.Exception:
            case LogType.Warning:
                string fullMessage = string.Format("{0}\n\n{1}", logString, stackTrace);
                ShowPopup(type, fullMessage);
                break;

            case LogType.Log:
                break;

            default:
                ShowPopup(type, "Unsupported Log Type!");
                break;
        }
    }

    public void LoadCardDeck(int playerIndex)
    {
        // An empty active deck falls back to the first cards of the full card list, as many as the
        // tuned deck size.
        List<string> deck = GameServerManager.Instance.GetGameStateApi(playerIndex).Cards.ActiveDeckCards();
        int size = deck.Count;
		if (size == 0)
		{
			size = GameServerManager.Tuning.cards.Deck.Size;
			deck = Tuning.cards.GetAllCards();
		}

        playersLoadout[playerIndex] = new string[size];

        for(int i=0; i<size; i++)
        {
            playersLoadout[playerIndex][i] = deck[i];
        }
    }
    
    /// <summary>
    /// Returns a copy so callers cannot change the stored loadout.
    /// </summary>
    public string[] GetPlayerCardDeck(int playerIndex)
    {
        string[] loadout = new string[playersLoadout[playerIndex].Length];
        playersLoadout[playerIndex].CopyTo(loadout, 0);
        return loadout;
    }

    public void SetPlayerCardDeck(int playerIndex, string[] deck)
    {
        List<string> deckArg = new List<string>();
        for (int i = 0; i < deck.Length; ++i)
        {
            deckArg.Add(deck[i]);
        }
        
        GameServerManager.ExecuteCommand(
            playerIndex,
            new GameServer.CommandApi.SetDeckContents(deckArg)
        );
    }

    /// <summary>
    /// Returns a copy in the same order; nothing here shuffles.
    /// </summary>
    public string[] GetShuffledPlayerLoadout(int playerIndex)
    {
        var deck = GetPlayerCardDeck(playerIndex);

        string[] a = new string[deck.Length];
        string[] b = new string[deck.Length];
        deck.CopyTo(a, 0);

        for( int i=0;i<b.Length; i++)
        {
            b[i] = a[i];
        }

		a = null;
        return b;
    }

	public void TakeScreenshot(Camera cam)
	{
    }

	private float pauseStateChangeAtTime = 0;

    /// <summary>
    /// Time since the previous pause or resume; the first call measures from startup.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        var pauseTime = Time.realtimeSinceStartup - pauseStateChangeAtTime;
        pauseStateChangeAtTime = Time.realtimeSinceStartup;
        EventManager.Raise(new GameEvents.ApplicationPaused(pause, pauseTime));
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        EventManager.Raise(new GameEvents.ApplicationFocused(hasFocus));
    }

    public IEnumerator CheckInternetConnection(Action<bool> action){
        UnityWebRequest www = UnityWebRequest.Get("http://google.com");
        yield return www.SendWebRequest();
        if (www.error != null) {
            action(false);
        } else {
            action(true);
        }
        www.Dispose();
    }

    private List<string> invalidErrors = new List<string>(){ 
        "TooManyRequests",
        "TooManyItems"
    };
}
