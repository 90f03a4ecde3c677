/*
 * Forwards a skill's setup, charging, preview charging and triggering to its SkillButton, keeping
 * only the skill type itself; Config holds serializable per-skill settings such as description,
 * image, value and which board features are enabled.
 */
using System;
using UnityEngine;

using Match3;

public class Skill : MonoBehaviour {
    [Serializable]
    public struct Config {
        public BoosterType skillType;
        [Multiline] public String description;
        public Sprite instructImage;
        public int value;
        public bool enableIce;
        public bool enableHoney;
        public bool enableSyrup;
        public bool enableSpecialBlock;
        public bool enableCollectable;
    };

    private BoosterType _skillType;
    public BoosterType SkillType { get { return _skillType; } }

    [SerializeField]
    private SkillButton _skillButton;

    public void LoadSkill(Doctor doctor, CandyColor color, BoosterType skillType, int skillCost)
    {
        _skillType = skillType;
        // LoadSkill must run before the charge calls, since they rely on the cost and doctor the
        // button stores here.
        _skillButton.Initialize(doctor, color, skillType, skillCost);
    }

    public void ChargeSkillPreview(int energy)
    {
        _skillButton.ChargeSkillPreview(energy);
    }

    public void ChargeSkill(int energy)
    {
        _skillButton.ChargeSkill(energy);
    }

    public void OnSkillTriggered()
    {
        _skillButton.OnSkillTriggered();
    }
}
