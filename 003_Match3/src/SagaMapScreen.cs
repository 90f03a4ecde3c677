using System.Collections.Generic;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Home screen: one button per level up to the tuned maximum, open up to the player's unlocked
/// level (a locked level's button is not interactable). An open level opens its puzzle select
/// popup. Opening the map, or coming back to it, highlights its bottom panel button; opening it
/// starts its tutorial view.
/// </summary>
public class SagaMapScreen : GameMenu<SagaMapScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private SagaMapScreenTutorialView _tutorialView;
    [SerializeField] private Transform _levelButtonContainer;
    [SerializeField] private Button _levelButtonPrefab;

    private readonly List<Button> _levelButtons = new List<Button>();

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        BottomPanelWidget.HighlightSagaMapButton();

        UpdateLevelButtons();

        _tutorialView.Init();
    }

    protected override void OnRefresh()
    {
        base.OnRefresh();

        BottomPanelWidget.HighlightSagaMapButton();

        UpdateLevelButtons();
    }

    /// <summary>
    /// The map is the root screen, so back has nowhere to go.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    /// <summary>
    /// Makes the buttons the tuning asks for on first use, numbered from 1, and opens those up to
    /// the unlocked level.
    /// </summary>
    private void UpdateLevelButtons()
    {
        int maxLevel = gamestate.Puzzle.GetMaxLevel();

        while (_levelButtons.Count < maxLevel)
        {
            int levelNum = _levelButtons.Count + 1;
            Button button = Instantiate(_levelButtonPrefab, _levelButtonContainer, false);
            button.name = "Level" + levelNum;
            button.onClick.AddListener(() => OnLevelButtonPressed(levelNum));
            button.GetComponentInChildren<TMP_Text>().text = levelNum.ToString();
            _levelButtons.Add(button);
        }

        for (int i = 0; i < _levelButtons.Count; i++)
        {
            int levelNum = i + 1;
            _levelButtons[i].gameObject.SetActive(levelNum <= maxLevel);
            _levelButtons[i].interactable = IsLevelUnlocked(levelNum);
        }
    }

    private bool IsLevelUnlocked(int levelNum)
    {
        return levelNum <= gamestate.Puzzle.GetNextLevel() && levelNum <= gamestate.Puzzle.GetMaxLevel();
    }

    public void OnLevelButtonPressed(int levelNum)
    {
        if (!IsLevelUnlocked(levelNum))
            return;

        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonGenMed.Play();
        PuzzleSelectPopupScreen.Show(levelNum);
    }
}
