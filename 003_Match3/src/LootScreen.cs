/*
 * The screen shown after a puzzle, where loot boxes are opened by spending GachaToken currency.
 * Show opens the screen and SetupScreen loads the puzzle result, resets every cached loot box and
 * starts the tutorial view. TryOpenLootBox spends a token through a server command and refreshes
 * the flow buttons. Continue and Restart stay hidden while the game state still reports required
 * openings.
 */
using MenuSystem;
using UnityEngine;
using UnityEngine.UI;

public class LootScreen : GameMenu<LootScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private LootScreenTutorialView _tutorialView;
    [SerializeField] private GameObject _continueButton;
    [SerializeField] private GameObject _restartButton;
    [SerializeField] private LayoutGroup _lootBoxLayoutGroup;
    [SerializeField] private DoctorRenderContainer _doctorRenderContainer;

    private GameServer.PuzzleResultStateData _resultData;
    private LootBox[] _lootBoxes;

    public bool Interactable
    {
        get => _canvasGroup.interactable;
        set => _canvasGroup.interactable = value;
    }

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }

    protected override void Awake()
    {
        base.Awake();

        // Only LootBox children present at Awake are cached and used later by reset, enable and
        // highlight.
        _lootBoxes = _lootBoxLayoutGroup.GetComponentsInChildren<LootBox>();
    }

    public override void OnBackPressed()
    {
        // Back is ignored, so the player can leave only through the Continue or Restart buttons.
        return;
    }

    protected override void OnRefresh()
    {
        base.OnRefresh();

        Interactable = true;
    }

    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();
        SetupScreen();
    }

    public static void Show() => Open().SetupScreen();

    private void SetupScreen()
    {
        Interactable = true;

        _resultData = gamestate.Puzzle.GetPuzzleResultStateData();

        // Without result data, setup stops here, leaving the buttons, boxes and tutorial as they
        // were before.
        if (_resultData == null)
            return;

        UpdateFlowButtons();

        foreach (var lootBox in _lootBoxes)
            lootBox.Reset(_doctorRenderContainer);

        _tutorialView.Init();
    }

    public void OnContinueButton()
    {
        // Rewards are claimed before moving to the saga map.
        gamestate.ExecuteCommand(new GameServer.CommandApi.ClaimLootRewards());
        GameMenu<SagaMapScreen>.Show();
    }

    public void OnRestartButton()
    {
        PuzzleSelectPopupScreen.Show(gamestate.Puzzle.GetCurrentlyPlayingLevel());
    }

    /// <summary>
    /// rewardItem is written only on success; when one GachaToken can't be afforded it keeps the
    /// caller's value and false is returned.
    /// </summary>
    public bool TryOpenLootBox(ref GameServer.RewardItem rewardItem)
    {
        if (gamestate.Currency.CanAfford(new CurrencyDict("GachaToken", 1)))
        {
            var cmd = new GameServer.CommandApi.OpenNextLootBox(false);
            rewardItem = gamestate.ExecuteCommand<GameServer.RewardItem>(cmd);
            Analytics.openLootBox(rewardItem);
            UpdateFlowButtons();
            return true;
        }

        return false;
    }

    private void UpdateFlowButtons()
    {
        // For example, two openings left hides both buttons; once the count reaches zero, Continue
        // appears.
        if (gamestate.Puzzle.GetRequiredLootBoxOpenings() > 0)
        {
            _continueButton.SetActive(false);
            _restartButton.SetActive(false);
            return;
        }

        _continueButton.SetActive(true);
        // Restart is only offered on a victory; otherwise it keeps its earlier state, which is
        // hidden while openings remain.
        if (_resultData.puzzleResultDetailed == GameServer.PuzzleResultDetailed.FirstWin
            || _resultData.puzzleResultDetailed == GameServer.PuzzleResultDetailed.RepeatWin)
        {
            _restartButton.SetActive(true);
        }

        // The tutorial is told only once the buttons become available, not while openings remain.
        _tutorialView.OnFlowButtonsEnabled();
    }

    public void HideFlowButtons()
    {
        _continueButton.SetActive(false);
        _restartButton.SetActive(false);
    }

    public void EnableLootBoxes(bool enable)
    {
        foreach (var lootBox in _lootBoxes)
            lootBox.interactable = enable;
    }

    public void HighlightLootBoxesOpened()
    {
        foreach (var lootBox in _lootBoxes)
            lootBox.HighlightOpened();
    }
}
