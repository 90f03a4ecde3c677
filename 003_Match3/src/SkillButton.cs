/*
 * A button that charges a doctor's skill with energy up to a cost and lets the player use it once
 * full. Initialize colors the icon, frame and bars from the candy color and resets progress;
 * ChargeSkill and ChargeSkillPreview add clamped energy to the real and preview bars. When the
 * real bar's fill animation completes, the button loses its desaturation, plays a color-specific
 * sound, notifies the doctor, raises SkillChargedEvent and logs analytics. A press at full energy
 * during play enables booster mode, and OnSkillTriggered drains the energy to zero.
 */
using Archon.SwissArmyLib.Coroutines;
using Archon.SwissArmyLib.Utils;
using UnityEngine;
using UnityEngine.UI;

using Match3;

public class SkillButton : AnimatedButton
{
    [SerializeField]
    private OverrideShader _desaturateShader;

    [SerializeField]
    private Image _iconImage;

    [SerializeField]
    private Image _frameImage;

    [SerializeField]
    private ProgressBar _progressBar;

    [SerializeField]
    private Image _progressBarImage;

    [SerializeField]
    private Image _previewProgressBarImage;

    [SerializeField]
    private Outline _progressBarOutline;

    [SerializeField]
    private Image _progressBarBG;

    private Animator _progressAnimator;

    private int _energy;
    private int _energyPreview;
    private int _energyCost;

    private Doctor _doctor;
    private BoosterType _skillType;
    private CandyColor _color;

    protected override void Awake()
    {
        base.Awake();
        _progressAnimator = _progressBar.GetComponent<Animator>();
    }

    public void Initialize(Doctor doctor, CandyColor color, BoosterType skillType, int energyCost)
    {
        _doctor = doctor;
        _skillType = skillType;
        _color = color;

        // The button is initialized for every game; the listener is added once.
        onClick.RemoveListener(OnButtonPressed);
        onClick.AddListener(OnButtonPressed);

        _iconImage.sprite = UILookUp.GetSkillIconFor(skillType);

        Color32 c = UILookUp.GetColor32For(color);
        _frameImage.color = c;
        _progressBarImage.color = c;
        _progressBarOutline.effectColor = c;

        _progressBarBG.color = UILookUp.GetBGColor32For(color);
        // The preview bar uses the same color at 40% opacity; Color32 channels, 0 to 255, are
        // divided by 255 for Color.
        _previewProgressBarImage.color = new Color(c.r / 255f, c.g / 255f, c.b / 255f, 0.4f);

        _energyCost = energyCost;

        ResetProgress();
    }

    public void ResetProgress()
    {
        _energy = 0;
        _energyPreview = 0;
        _progressBar.SetProgress(_energy, _energyCost);
        _progressBar.SetPreview(_energyPreview, _energyCost);
        // Desaturation shows the skill as not charged until a fill animation completes.
        _desaturateShader.ApplyOverride(true);
    }

    private void PlayChargedAudio()
    {
        // Colors without a case only log an error and play nothing.
        switch(_color)
        {
            case CandyColor.Blue:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedBlue.Play();
            break;
            case CandyColor.Green:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedGreen.Play();
            break;
            case CandyColor.Orange:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedOrange.Play();
            break;
            case CandyColor.Purple:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedPurple.Play();
            break;
            case CandyColor.Red:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedRed.Play();
            break;
            case CandyColor.Yellow:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillChargedYellow.Play();
            break;
            default:
            Debug.LogErrorFormat("Unknown Candy Color: {0}", _color);
            break;
        }
    }

    private void PlayUsedAudio()
    {
        switch(_color)
        {
            case CandyColor.Blue:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedBlue.Play();
            break;
            case CandyColor.Green:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedGreen.Play();
            break;
            case CandyColor.Orange:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedOrange.Play();
            break;
            case CandyColor.Purple:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedPurple.Play();
            break;
            case CandyColor.Red:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedRed.Play();
            break;
            case CandyColor.Yellow:
            AudioManager.Instance.Events.gameplaySFX.abilitySkillUsedYellow.Play();
            break;
            default:
            Debug.LogErrorFormat("Unknown Candy Color: {0}", _color);
            break;
        }
    }

    public void ChargeSkillPreview(int energy)
    {
        // Once the preview is full, further preview charges are ignored; otherwise the sum is
        // clamped, e.g. cost 10, preview 8 plus 5 gives 10.
        if(_energyPreview == _energyCost)
        {
            return;
        }

        _energyPreview = _energyPreview + energy;
        if(_energyPreview > _energyCost)
        {
            _energyPreview = _energyCost;
        }

        _progressBar.SetPreview(_energyPreview, _energyCost);
    }

    public void ChargeSkill(int energy)
    {
        // Full energy ignores further charges, so the fill animation and its completion callback
        // do not run again.
        if(_energy == _energyCost)
        {
            return;
        }
        _energy = _energy + energy;
        if(_energy > _energyCost)
        {
            _energy = _energyCost;
        }

        _progressAnimator.SetTrigger("Filling");
        // The completion callback runs only when the animation finishes; a cancelled animation
        // instead resets the progress animator.
        _progressBar.AnimateProgress(_energy, _energyCost, 0.5f, onCompleted: () =>
        {
            this._desaturateShader.ApplyOverride(false);
            PlayChargedAudio();
            _animator.SetTrigger("Charged");
            _doctor.SkillReady();
            EventManager.Raise(new SkillChargedEvent(this._skillType));
            // Analytics gets the level number, moves left, doctor id and skill type at the moment
            // of charging.
            Analytics.doctorSkillCharged(MatchGameScreen.Instance.LevelNum, MatchGameScreen.Instance.MovesLeftCount, _doctor.DoctorId, this._skillType);
        },
        onCancelled: ()=>{
            _progressAnimator.SetTrigger("Reset");
        });
    }

    protected override void Press()
    {
        // An inactive button ignores presses; otherwise the base click action runs as a
        // BetterCoroutines coroutine.
        if(!IsActive())
        {
            return;
        }
        BetterCoroutines.Start(this.InvokeOnClickAction());
    }

    public void OnButtonPressed()
    {
        // Clicks while the skill is not fully charged, or after the game has finished, do nothing.
        if(_energy == _energyCost && !MatchGameScreen.Instance.gameFinished)
        {
            MatchGameScreen.Instance.EnableBoosterMode(_doctor);
        }
    }

    public void OnSkillTriggered()
    {
        // Triggers before the game starts or after it finishes change nothing.
        if(MatchGameScreen.Instance.gameStarted && !MatchGameScreen.Instance.gameFinished)
        {
            _energy = 0;
            _desaturateShader.ApplyOverride(true);
            _animator.SetTrigger("Discharged");
            _progressAnimator.SetTrigger("Filling");
            PlayUsedAudio();

            // The bar animates down to zero; the preview value and bar are reset in the
            // cancellation callback.
            _progressBar.AnimateProgress(_energy, _energyCost, 0.5f, onCancelled: ()=>{
                _progressAnimator.SetTrigger("Reset");
                _energyPreview = 0;
                _progressBar.SetPreview(_energyPreview, _energyCost);
            });
        }
    }
}
