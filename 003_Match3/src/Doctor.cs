using DG.Tweening;
using UnityEngine;

using Match3;

/// <summary>
/// One doctor slot on the match screen: holds a deck doctor's id, colour and healing power, passes
/// charge to its Skill, heals the patient, and plays the doctor model's skill and heal animations.
/// </summary>
public class Doctor : MonoBehaviour
{
    /// <summary>
    /// Heals that no skill multiplies heal the doctor's healing power once.
    /// </summary>
    public const int DefaultHealingMultiplier = 1;

    [SerializeField]
    private Skill _skill;

    private string _doctorId;
    private CandyColor _color;
    private int _healingPower;
    private int _healingMultiplier = DefaultHealingMultiplier;

    private Animator _modelAnimator;

    public string DoctorId { get { return _doctorId; } }

    public CandyColor Color { get { return _color; } }

    public Skill Skill { get { return _skill; } }

    /// <summary>
    /// Binds the slot to a deck doctor and its freshly made model, and loads the doctor's skill
    /// with an empty charge.
    /// </summary>
    public void Initialize(string doctorId, GameObject model)
    {
        GameServer.DoctorsTuningData.DoctorDef doctorDef = GameServerManager.Tuning.doctors.Doctors[doctorId];

        _doctorId = doctorId;
        _color = doctorDef.Color;
        _healingPower = MatchGameScreen.Instance.gamestate.Doctors.GetHealingPower(doctorId);
        _healingMultiplier = DefaultHealingMultiplier;

        _modelAnimator = model != null ? model.GetComponentInChildren<Animator>(true) : null;

        _skill.LoadSkill(this, _color, doctorDef.SkillType, doctorDef.SkillCost);
    }

    public void ChargeSkillPreview(int energy)
    {
        _skill.ChargeSkillPreview(energy);
    }

    public void ChargeSkill(int energy)
    {
        _skill.ChargeSkill(energy);
    }

    /// <summary>
    /// Called by the skill button once its bar has filled.
    /// </summary>
    public void SkillReady()
    {
        SetModelTrigger("skillReady");
    }

    public void OnSkillTriggered()
    {
        _skill.OnSkillTriggered();
        SetModelTrigger("skill");
    }

    /// <summary>
    /// What the last heal gave: the healing power times the multiplier of that heal.
    /// </summary>
    public int GetHealHealth()
    {
        return _healingPower * _healingMultiplier;
    }

    public int GetHealHealthWithDefaultMultiplier()
    {
        return _healingPower * DefaultHealingMultiplier;
    }

    /// <summary>
    /// A heal from a candy of this doctor's colour.
    /// </summary>
    public void HealPatient(Patient patient)
    {
        _healingMultiplier = DefaultHealingMultiplier;
        patient.OnHealed(GetHealHealth());
        SetModelTrigger("heal");
    }

    /// <summary>
    /// A heal from the doctor's Direct skill: the patient gets it at once, and the skill's heal
    /// particle flies from the skill button to the health bar.
    /// </summary>
    public void HealPatient(Patient patient, int healingMultiplier)
    {
        _healingMultiplier = healingMultiplier;
        patient.OnHealed(GetHealHealth());
        SetModelTrigger("heal");
        PlayDirectHealParticle();
    }

    private void PlayDirectHealParticle()
    {
        GameObject prefab = UILookUp.GetDirectHealParticlePrefabFor(_skill.SkillType);
        if (prefab == null)
        {
            return;
        }

        MatchGameScreen screen = MatchGameScreen.Instance;
        GameObject particle = Instantiate(prefab, screen.GetCanvas().transform, false);
        particle.transform.position = _skill.transform.position;
        particle.transform.localScale = Vector3.one * Tuning.game.directHealParticleScale;
        particle.transform.DOMove(screen.GetCollectGemEndPosition(), Tuning.game.directHealParticleTime)
            .SetEase(Ease.OutSine)
            .OnComplete(() => Destroy(particle));
    }

    private void SetModelTrigger(string trigger)
    {
        if (_modelAnimator != null)
        {
            _modelAnimator.SetTrigger(trigger);
        }
    }
}
