using System;
using System.Collections.Generic;
using GameServer;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup before a level: shows the level, the doctors of the active deck (an arrow on those that
/// can be upgraded) and the cost to play. A doctor opens its profile in place of this popup; play
/// starts the match when the cost can be paid, otherwise says that energy is short.
/// </summary>
public class PuzzleSelectPopupScreen : GamePopup<PuzzleSelectPopupScreen>
{
    /// <summary>
    /// One deck doctor's place in the popup; its canvas is what the tutorial raises over the
    /// darkened overlay.
    /// </summary>
    [Serializable]
    public class DoctorSlot
    {
        public Canvas canvas;
        public Button button;
        public Image colorIcon;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI levelText;
        public GameObject upgradeArrow;

        [NonSerialized] public string doctorId;
    }

    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private PuzzleSelectPopupScreenTutorialView _tutorialView;
    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private DoctorSlot[] _doctorSlots;
    [SerializeField] private CurrencyWidget[] _costCurrencies;

    private readonly HashSet<string> _forcedUpgrades = new HashSet<string>();

    public int LevelNum { get; private set; }

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }

    protected override void Awake()
    {
        base.Awake();

        foreach (DoctorSlot slot in _doctorSlots)
        {
            DoctorSlot boundSlot = slot;
            boundSlot.button.onClick.AddListener(() => OnDoctorPressed(boundSlot));
        }
    }

    public static void Show(int levelNum)
    {
        Open().SetupScreen(levelNum);
    }

    private void SetupScreen(int levelNum)
    {
        LevelNum = levelNum;

        _titleText.SetText(string.Format("Episode {0}", levelNum));

        UpdateDoctorSlots();
        UpdateCost();

        _tutorialView.Init();
    }

    protected override void OnRefresh()
    {
        base.OnRefresh();

        UpdateDoctorSlots();
    }

    private void UpdateDoctorSlots()
    {
        List<string> deck = gamestate.Doctors.ActiveDeckDoctors();

        for (int i = 0; i < _doctorSlots.Length; i++)
        {
            DoctorSlot slot = _doctorSlots[i];
            slot.doctorId = i < deck.Count ? deck[i] : null;
            slot.canvas.gameObject.SetActive(slot.doctorId != null);

            if (slot.doctorId == null)
                continue;

            DoctorsTuningData.DoctorDef doctorDef = GameServerManager.Tuning.doctors.Doctors[slot.doctorId];
            slot.colorIcon.sprite = SpriteAtlasManagerBehaviour.GetSprite("DoctorIcon_" + doctorDef.Color, SpriteAtlasManagerBehaviour.AtlasType.GUI);
            slot.nameText.SetText(doctorDef.Name.Replace('\n', ' '));
            slot.levelText.SetText(gamestate.Doctors.GetDoctorLevel(slot.doctorId).ToString());
            UpdateUpgradeArrow(slot);
        }
    }

    private void UpdateUpgradeArrow(DoctorSlot slot)
    {
        slot.upgradeArrow.SetActive(_forcedUpgrades.Contains(slot.doctorId) || gamestate.Doctors.CanAffordUpgrade(slot.doctorId));
    }

    /// <summary>
    /// Only positive cost entries get a widget, packed from index 0.
    /// </summary>
    private void UpdateCost()
    {
        foreach (CurrencyWidget widget in _costCurrencies)
        {
            widget.gameObject.SetActive(false);
        }

        int index = 0;
        foreach (KeyValuePair<string, int> cost in gamestate.Puzzle.GetCost(LevelNum))
        {
            if (cost.Value <= 0 || index >= _costCurrencies.Length)
                continue;

            _costCurrencies[index].SetCurrency(cost.Key, cost.Value);
            _costCurrencies[index].gameObject.SetActive(true);
            index++;
        }
    }

    /// <summary>
    /// Shows the upgrade arrow on a deck doctor whatever the player can afford, until turned off.
    /// </summary>
    public void ForceUpgradeAvailable(string doctorId, bool force)
    {
        if (force)
        {
            _forcedUpgrades.Add(doctorId);
        }
        else
        {
            _forcedUpgrades.Remove(doctorId);
        }

        foreach (DoctorSlot slot in _doctorSlots)
        {
            if (slot.doctorId == doctorId)
            {
                UpdateUpgradeArrow(slot);
            }
        }
    }

    /// <summary>
    /// The canvas of the deck doctor's slot, or null when the doctor is not in the deck.
    /// </summary>
    public Canvas GetDoctorCanvas(string doctorId)
    {
        foreach (DoctorSlot slot in _doctorSlots)
        {
            if (slot.doctorId == doctorId)
            {
                return slot.canvas;
            }
        }
        return null;
    }

    /// <summary>
    /// The popup closes before the profile opens, so the tutorial's tap-profile step ends (its
    /// view closes the tooltip on close) before the profile's tutorial view looks at the step.
    /// </summary>
    private void OnDoctorPressed(DoctorSlot slot)
    {
        if (slot.doctorId == null)
            return;

        string doctorId = slot.doctorId;
        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonGenSmall.Play();
        Close();
        DoctorProfilePopupScreen.Show(doctorId);
    }

    /// <summary>
    /// Play: the match screen opens over the map once this popup is closed; the match itself
    /// takes the cost when it starts.
    /// </summary>
    protected override void OnOkButtonClicked()
    {
        int levelNum = LevelNum;

        if (gamestate.Puzzle.GetCanAfford(levelNum))
        {
            Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonStart.Play();
            Close();
            Menu<MatchGameScreen>.Instance.Show(levelNum);
        }
        else
        {
            Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonLocked.Play();

            // The label has a slot for the time to the next energy, as in the energy header.
            TimeSpan untilNext = gamestate.Energy.GetNextEnergyTime() - ServerTime.UtcNow;
            if (untilNext < TimeSpan.Zero)
            {
                untilNext = TimeSpan.Zero;
            }
            GenericPopupScreen.Show(Loc.Get("ERROR_TITLE_GENERIC"), string.Format(Loc.Get("NOT_ENOUGH_ENERGY_LABEL"), untilNext.ToString(@"m\:ss")));
        }
    }

    protected override void OnNoButtonClicked()
    {
    }

    protected override void OnCloseButtonClicked()
    {
        Close();
    }

    public override void OnBackPressed()
    {
        Close();
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpOpenHud.Play();
    }

    protected override void OnClose()
    {
        base.OnClose();

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpCloseHud.Play();
    }
}
