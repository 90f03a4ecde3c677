/*
 * Announces a newly unlocked doctor. It plays the unlock sound and fills the name, colour and
 * skill views from tuning data. When a render container exists, it also shows the doctor's model
 * and, after a tuned delay, triggers its reaction animation. Show opens the popup through the menu
 * system and runs SetupScreen with the entry animation.
 */
using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using DG.Tweening;
using static GameServer.DoctorsTuningData;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DoctorUnlockedPopupScreen : GamePopup<DoctorUnlockedPopupScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private DoctorRenderContainer _doctorRenderContainer;
    [SerializeField] private RawImage            _doctorImage;
    [SerializeField] private Image               _dimmerPanel;
    [SerializeField] private RectTransform       _dialogPanel;
    [SerializeField] private Image _nameBackground;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private Image _colorIcon;
    [SerializeField] private Image _skillBackground;
    [SerializeField] private TextMeshProUGUI _skillNameText;
    [SerializeField] private TextMeshProUGUI _skillDescriptionText;
    [SerializeField] private Image _skillIcon;
    [SerializeField] private Image _skillInfoGraphic;

    private string _doctorId;
    
    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }
    
    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();
        
        // Editor preview with a fixed doctor id.
        SetupScreen("Doctor_004", true);
    }
    
    public static void Show(string doctorId)
    {
        DoctorUnlockedPopupScreen screen = Menu<DoctorUnlockedPopupScreen>.Open();
        screen.SetupScreen(doctorId, true);
    }
    
    public void SetupScreen(string doctorId, bool animate)
    {
        // The unlock sound plays from SetupScreen, so it also plays in the editor preview, in
        // addition to the open sound played by OnOpen.
        Singleton<AudioManager>.Instance.Events.presentation.doctorUnLock.Play();

        _doctorId = doctorId;
        
        if (animate)
        {
            // The panel scales up from 0.2 with an OutBack overshoot while the dimmer fades in
            // from transparent.
            var tweener = _dialogPanel.transform.DOScale(.2f, .4f).From().SetEase(Ease.OutBack);
        
            _dimmerPanel.DOFade(0, .2f).From();
        }
        
        // The id must exist in the tuning doctors table.
        DoctorDef doctorDef = GameServerManager.Tuning.doctors.Doctors[_doctorId];
            
        _nameBackground.sprite = UILookUp.GetBGSpriteFor(doctorDef.Color);
        // Newlines in the name are flattened to spaces.
        _nameText.SetText(doctorDef.Name.Replace('\n', ' '));

        _colorIcon.sprite = SpriteAtlasManagerBehaviour.GetSprite("DoctorIcon_" + doctorDef.Color, SpriteAtlasManagerBehaviour.AtlasType.GUI);

        _skillBackground.sprite = UILookUp.GetBGSpriteFor(doctorDef.Color);
        _skillNameText.SetText(Loc.Get("SKILL_NAME_" + doctorDef.SkillType));
        _skillDescriptionText.SetText(Loc.Get("SKILL_DESCRIPTION_" + doctorDef.SkillType));
        _skillIcon.sprite = UILookUp.GetSkillIconFor(doctorDef.SkillType);
        _skillInfoGraphic.sprite = UILookUp.GetSkillInfoGraphicFor(doctorDef.SkillType);

        // The reaction coroutine is started only inside this check, so DoReactionAnim can use the
        // container without testing it.
        if (_doctorRenderContainer != null)
        {
            _doctorRenderContainer.CreateDoctorModel(_doctorId);
            _doctorImage.texture = _doctorRenderContainer.renderTexture;

            BetterCoroutines.Start(DoReactionAnim());
        }
    }

    /// <summary>
    /// Waits one frame and then the tuned unlock delay before firing the model's "Reaction0"
    /// trigger.
    /// </summary>
    private IEnumerator DoReactionAnim()
    {
        yield return null; // wait one frame for the container to configure itself.

        //This wait is soley to wait until the "election machine" has completely returned before playing the doctor 
        //unlock reaction so that it actually looks generous
        yield return BetterCoroutines.WaitForSeconds(Tuning.game.doctorUnlockAnimWaitTime);
        
        // The model's Animator is found even once the popup has been closed.
        _doctorRenderContainer.GetComponentInChildren<Animator>(true).SetTrigger("Reaction0");
    }

    protected override void OnCloseButtonClicked()
    {
        Close();
    }

    protected override void OnOkButtonClicked()
    {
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

    protected override void OnNoButtonClicked()
    {
    }
}
