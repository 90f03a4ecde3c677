/*
 * Shows one doctor's profile (name, colour, skill texts and icons, rendered model, level and
 * healing power) and lets the player level that doctor up. Show opens the popup and calls
 * SetupScreen, which fills the fixed views from tuning data and then calls UpdateLevelStats to
 * fill the level, the cost widgets and the cached affordability flags. OnLevelUpButtonPressed
 * takes one of three paths: a free upgrade token armed by ShowFreeUpgrade, a normal paid upgrade,
 * or a popup that either offers "Regular" coins for the shortfall or just lists the cost. Every
 * path that runs LevelUpDoctor calls UpdateLevelStats(true), which starts the level-up animation
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Archon.SwissArmyLib.Coroutines;
using DG.Tweening;
using dortelor.tech;
using GameServer;
using static GameServer.CommandApi;
using static GameServer.DoctorsTuningData;
using Match3;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DoctorProfilePopupScreen : GamePopup<DoctorProfilePopupScreen>
{
    [SerializeField] private DoctorProfilePopupScreenTutorialView _tutorialView;
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private DoctorRenderContainer _doctorRenderContainer;
    [SerializeField] private RawImage _doctorImage;
    [SerializeField] private Image _dimmerPanel;
    [SerializeField] private RectTransform _dialogPanel;
    [SerializeField] private Image _nameBackground;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private Image _colorIcon;
    [SerializeField] private Image _skillBackground;
    [SerializeField] private TextMeshProUGUI _skillNameText;
    [SerializeField] private TextMeshProUGUI _skillDescriptionText;
    [SerializeField] private Image _skillIcon;
    [SerializeField] private Image _skillInfoGraphic;
    [SerializeField] private TextMeshProUGUI _levelText;
    [SerializeField] private TextMeshProUGUI _healPowerText;
        
    [SerializeField] private GameObject _levelUpPanel;
    [SerializeField] private CurrencyWidget[] _levelUpCurrencies;
    [SerializeField] private Button _levelUpButton;

    [SerializeField] private ParticleSystem levelParticles;
    [SerializeField] private ParticleSystem healParticles;
    [SerializeField] private ParticleSystem levelUpConfettiParticles;

    [SerializeField] private GameObject _costFreeText;
    [SerializeField] private GameObject _costLayoutGroup;

    /// <summary>
    /// Set by SetupScreen and read by every other method, so SetupScreen must run before any button
    /// handler.
    /// </summary>
    private string _doctorId;
    /// <summary>
    /// Set only by ShowFreeUpgrade. It is cleared by SetupScreen and after a token upgrade.
    /// </summary>
    private bool _useDoctorUpgradeToken;

    /// <summary>
    /// Cached results of CanAffordUpgrade, refreshed in SetupScreen and at the end of
    /// UpdateLevelStats. OnLevelUpButtonPressed reads them instead of asking again.
    /// </summary>
    private bool _canAffordCurrency;
    private bool _canAffordDupes;
    
    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }
    
    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();
        
        // Editor preview with a fixed doctor id.
        SetupScreen("Doctor_002", true);
    }
    
    public static void Show(string doctorId)
    {
        DoctorProfilePopupScreen screen = Menu<DoctorProfilePopupScreen>.Open();
        screen.SetupScreen(doctorId, true);
    }

    public void SetupScreen(string doctorId, bool animate)
    {
        _doctorId = doctorId;
        _useDoctorUpgradeToken = false;
            
        if (animate)
        {
            // From() makes the panel start at 0.2 scale and grow back to its set scale over 0.4s,
            // overshooting slightly with OutBack.
            var tweener = _dialogPanel.transform.DOScale(.2f, .4f).From().SetEase(Ease.OutBack);

            // The dimmer fades in from fully transparent over 0.2s.
            _dimmerPanel.DOFade(0, .2f).From();
        }

        // The id must be present in the tuning doctors table.
        DoctorDef doctorDef = GameServerManager.Tuning.doctors.Doctors[_doctorId];
            
        _nameBackground.sprite = UILookUp.GetBGSpriteFor(doctorDef.Color);
        // Newlines in the tuning name are flattened so the name shows on one line.
        _nameText.SetText(doctorDef.Name.Replace('\n', ' '));

        _colorIcon.sprite = SpriteAtlasManagerBehaviour.GetSprite("DoctorIcon_" + doctorDef.Color, SpriteAtlasManagerBehaviour.AtlasType.GUI);

        _skillBackground.sprite = UILookUp.GetBGSpriteFor(doctorDef.Color);
        // Localization keys are built by appending the skill type to a fixed prefix.
        _skillNameText.SetText(Loc.Get("SKILL_NAME_" + doctorDef.SkillType));
        _skillDescriptionText.SetText(Loc.Get("SKILL_DESCRIPTION_" + doctorDef.SkillType));
        _skillIcon.sprite = UILookUp.GetSkillIconFor(doctorDef.SkillType);
        _skillInfoGraphic.sprite = UILookUp.GetSkillInfoGraphicFor(doctorDef.SkillType);

        // Without a render container the raw image keeps whatever texture it already had.
        if (_doctorRenderContainer != null)
        {
            _doctorRenderContainer.CreateDoctorModel(_doctorId);
            _doctorImage.texture = _doctorRenderContainer.renderTexture;
        }

        gamestate.Doctors.CanAffordUpgrade(_doctorId, out _canAffordCurrency, out _canAffordDupes);

        UpdateLevelStats();

        _tutorialView.Init();
        // The first time a new doctor is viewed, a ViewedNewDoctor command runs and an analytics
        // event is sent.
        if (gamestate.Doctors.IsNewDoctor(_doctorId))
        {
            var cmd = new ViewedNewDoctor(_doctorId);
            gamestate.ExecuteCommand(cmd);
            
            Analytics.viewedNewDoctor(_doctorId);
        }
    }
    
    protected override void OnCloseButtonClicked()
    {
        Close();
    }
    
    protected override void OnOkButtonClicked()
    {
    }

    protected override void OnNoButtonClicked()
    {
    }

    /// <summary>
    /// In the level-up case the healing power label is deliberately not written here. It still
    /// holds the old value, which DoLevelUpAnim parses as the start of its roll-up.
    /// </summary>
    private void UpdateLevelStats(bool isLevelUp = false)
    {
        int level = gamestate.Doctors.GetDoctorLevel(_doctorId);
        _levelText.SetText(level.ToString());
         
        // At max level the whole level-up panel, button included, is hidden.
        _levelUpPanel.SetActive(!gamestate.Doctors.IsDoctorAtMaxLevel(_doctorId));

        if (isLevelUp)
        {
            Singleton<AudioManager>.Instance.Events.presentation.doctorLevelUp.Play();

            BetterCoroutines.Start(DoLevelUpAnim());
        }
        else
        {
            int currentHealingPower = gamestate.Doctors.GetHealingPower(_doctorId);
            _healPowerText.text = currentHealingPower.ToString();
        }

        // Puts back the priced cost display, so any "free" text from ShowFreeUpgrade is cleared
        // whenever stats refresh. The token flag itself is not touched here.
        _costFreeText.SetActive(false);
        _costLayoutGroup.SetActive(true);
        
        // All widgets are hidden first, then one widget is shown per positive price entry, in the
        // dictionary's order. For example, two positive entries and one zero entry show widgets 0
        // and 1. There must be at least as many widgets as positive entries, or the index runs
        // past the array.
        for (int i = 0; i < _levelUpCurrencies.Length; i++)
        {
            _levelUpCurrencies[i].gameObject.SetActive(false);
        }

        CurrencyDict levelUpCost = gamestate.Doctors.GetDoctorLevelUpgradeRequirements(_doctorId).Price;

        int index = 0;
        foreach (KeyValuePair<string, int> cost in levelUpCost)
        {
            if (cost.Value <= 0)
                continue;
            
            _levelUpCurrencies[index].SetCurrency(cost.Key, cost.Value);
            _levelUpCurrencies[index].gameObject.SetActive(true);
            
            index++;
        }

        // Recomputed after a possible level change so the next press is judged against the new
        // price.
        gamestate.Doctors.CanAffordUpgrade(_doctorId, out _canAffordCurrency, out _canAffordDupes);
    }
    
    public void OnLevelUpButtonPressed()
    {
        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonConfirm.Play();
        
        // The token path is checked first and ignores both affordability flags.
        if (_useDoctorUpgradeToken)
        {
            var cmd = new LevelUpDoctor(_doctorId, false, _useDoctorUpgradeToken);
            var result = gamestate.ExecuteCommand<LevelUpDoctor.Result>(cmd);
            
            Analytics.doctorLevelUp(_doctorId, result.NewDoctorLevel, result.Price);

            UpdateLevelStats(true);

            // Cleared after use so the next press pays normally.
            _useDoctorUpgradeToken = false;
            
            _tutorialView.OnUpgradeComplete();
        }
        else if (_canAffordCurrency && _canAffordDupes)
        {
            var cmd = new LevelUpDoctor(_doctorId, false, false);
            var result = gamestate.ExecuteCommand<LevelUpDoctor.Result>(cmd);
            
            Analytics.doctorLevelUp(_doctorId, result.NewDoctorLevel, result.Price);

            UpdateLevelStats(true);
        }
        else
        {
            // The requirements below are reduced per currency by the player's balance, leaving
            // only the shortfall.
            CurrencyDict requirements = new CurrencyDict(gamestate.Doctors.GetDoctorLevelUpgradeRequirements(_doctorId).Price);
            
            string requiredCurrencies = "";
            int convertedAmount = 0;
            bool convertible = true;
            
            // The keys are copied into a list first because entries are changed inside the loop.
            foreach (string currency in new List<string>(requirements.Keys))
            {
                int requirementAmount = requirements[currency];

                if (requirementAmount <= 0)
                    continue;

                // Every positive requirement is listed in the message, even those the player can
                // already cover.
                requiredCurrencies += Loc.GetCurrencyTextWithIcon(currency, requirementAmount);
                
                // With dupes missing, no shortfall is converted, so convertedAmount stays 0 and
                // the plain error popup is shown.
                if (!_canAffordDupes)
                    continue;

                // Example: a requirement of 300 with a balance of 120 leaves a remaining shortfall
                // of 180.
                requirements.ChangeCurrency(currency, -gamestate.Currency.GetBalance(currency));

                int remainingAmount = requirements[currency];

                if (remainingAmount <= 0)
                    continue;

                // -1 is "no rate" (the "Regular" coins themselves): coins cannot make up that
                // shortfall, so there is no offer.
                int regularAmount = gamestate.Currency.GetConvertedRegularCurrencyAmount(currency, remainingAmount);
                // A single -1 rate turns the offer off for the whole price.
                convertible = convertible && regularAmount >= 0;
                convertedAmount += regularAmount;
            }

            // The conversion offer only appears when there is a real shortfall and enough
            // "Regular" coins to cover all of it on top of the price's own coins.
            if (convertible && convertedAmount > 0 && gamestate.Currency.CanAfford("Regular", convertedAmount + gamestate.Doctors.GetDoctorLevelUpgradeRequirements(_doctorId).Price.get("Regular")))
            {
                // Configures the shared generic popup (close button, OK label with the coin cost,
                // OK action) before showing it.
                GamePopup<GenericPopupScreen>.EnableCloseButton(true);
                GenericPopupScreen.SetOkButtonText(string.Format(Loc.Get("BUTTON_SUBSTITUTE_COINS"), Loc.GetCurrencyTextWithIcon("Regular", convertedAmount)));
                GenericPopupScreen.SetOnOKAction(delegate ()
                {
                    // Same command as the normal path but with the first flag set true.
                    var cmd = new LevelUpDoctor(_doctorId, true, false);
                    var result = gamestate.ExecuteCommand<LevelUpDoctor.Result>(cmd);
            
                    Analytics.doctorLevelUp(_doctorId, result.NewDoctorLevel, result.Price);

                    UpdateLevelStats(true);
                    
                });
            
                GenericPopupScreen.ForceShowTopBar();
                GenericPopupScreen.Show(Loc.Get("CANNOT_AFFORD_UPGRADE_LABEL"), string.Format(Loc.Get("CANNOT_AFFORD_UPGRADE_CONVERSION_DESC"), requiredCurrencies));
            }
            else
            {
                // Shown when the shortfall cannot be converted or the coins do not cover it.
                GenericPopupScreen.Show(Loc.Get("ERROR_TITLE_GENERIC"), string.Format(Loc.Get("CANT_AFFORD_LEVEL_UP"), requiredCurrencies));
            }
            
        }
    }
    
    /// <summary>
    /// Must be called after SetupScreen, because SetupScreen clears the flag and UpdateLevelStats
    /// restores the cost display.
    /// </summary>
    public void ShowFreeUpgrade()
    {
        _useDoctorUpgradeToken = true;
        _costFreeText.SetActive(true);
        _costLayoutGroup.SetActive(false);
    }

    private IEnumerator DoLevelUpAnim()
    {
        levelParticles.Play(true);
        
        int currentLevel = gamestate.Doctors.GetDoctorLevel(_doctorId);
        // Grows to 2x over 0.5s and then shrinks back over 0.5s, matching the one-second wait
        // below.
        _levelText.transform.DOScale(2, .5f).OnComplete(() => _levelText.transform.DOScale(1, .5f));
        _levelText.SetText(currentLevel.ToString());
        
        yield return BetterCoroutines.WaitForSeconds(1);
        
        healParticles.Play(true);

        int currentHealingPower = gamestate.Doctors.GetHealingPower(_doctorId);
        
        // The start value comes from the label text left over from before the level-up, so that
        // text must be a plain integer.
        yield return BetterCoroutines.Start(RollUpRatingValues(_healPowerText, int.Parse(_healPowerText.text), currentHealingPower));
        
        levelUpConfettiParticles.Play(true);
        
        // The Animator search includes inactive children.
        if (_doctorRenderContainer != null)
        {
            _doctorRenderContainer.GetComponentInChildren<Animator>(true).SetTrigger("Reaction0");
        }
        
    }
    
    /// <summary>
    /// Steps the number once per frame. A gain over 20 moves in steps of delta/20, otherwise in
    /// steps of 1, with the last step clamped to the target. For example, 100 to 145 gives a step
    /// of 2, reaching 145 after 23 frames. If the target is not above the start, the loop does not
    /// run.
    /// </summary>
    private IEnumerator RollUpRatingValues(TextMeshProUGUI label, int prevValue, int targetValue)
    {
        int curValue = prevValue;
        int deltaValue = targetValue - prevValue;
        int rollAmt = deltaValue > 20 ? deltaValue / 20 : 1;

        label.transform.DOScale(2f, .25f);
        
        while (curValue < targetValue)
        {
            curValue = Mathf.Min(curValue + rollAmt, targetValue);
            label.text = curValue.ToString();
            yield return null;
        }
        
        label.transform.DOScale(1, .25f);
        label.text = curValue.ToString();

        // Extra pause after the roll-up, before the confetti plays.
        yield return BetterCoroutines.WaitForSeconds(.25f);
    }

// ######################## DEBUG BUTTONS ########################
    
    protected override void OnOpen()
    {
        base.OnOpen();

        SetupScreen();
        Singleton<AudioManager>.Instance.Events.hubScreen.popUpOpenHud.Play();
    }

    protected override void OnClose()
    {
        base.OnClose();

        Singleton<AudioManager>.Instance.Events.hubScreen.popUpCloseHud.Play();
    }

    private void SetupScreen()
    {
        
    }
    
    public void OnDebugLevelUp(int level)
    {
        
    }
    
    public void OnDebugLevelDown(int level)
    {
        
    }
}
