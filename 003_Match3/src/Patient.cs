/*
 * Tracks a patient's healed amount and a separate preview amount against a maximum and draws both
 * on a progress bar. LoadPatientData sets the maximum and must precede ResetProgress, which zeroes
 * both. OnHealed adds clamped health, plays healing particles and a sound, animates the bar over
 * half a second and may trigger a heal animation; EndGame triggers a wake animation.
 */
using TMPro;
using UnityEngine;

using Match3;

public class Patient : MonoBehaviour {
    [SerializeField] private ProgressBar _progressBar;

    [SerializeField] private GameObject _healingParticle;

    private int _health;
    private int _maxHealth;
    [HideInInspector]
    public string Id;

    public int Health { get { return _health; } }
    public int MaxHealth { get { return _maxHealth; } }

    private MatchGameScreen _matchGameScreen;
    private ObjectPool _statsPool;

    #region Preview
    private int _previewHealth;
    #endregion

    public Animator _modelAnimator;

    private void Awake () {
        // The particle object starts hidden and is turned on the first time OnHealed runs.
        _healingParticle.SetActive(false);
    }

    public void LoadPatientData (int maxHealth, MatchGameScreen matchGameScreen) {
        _maxHealth = maxHealth;
        _matchGameScreen = matchGameScreen;
        _statsPool = _matchGameScreen.statsPool.GetComponent<ObjectPool>();
    }

    public void ResetProgress () {
        _health = 0;
        _previewHealth = 0;
        _progressBar.SetProgress(_health, _maxHealth);
        _progressBar.SetPreview(_previewHealth, _maxHealth);
    }

    public bool IsFullHealth () {
        return _health >= _maxHealth;
    }

    public void OnPreviewHealed (int health) {
        _previewHealth += health;
        if (_previewHealth >= _maxHealth) {
            _previewHealth = _maxHealth;
        }
        _progressBar.SetPreview(_previewHealth, _maxHealth);
    }

    public void OnHealed (int health) {
        _health += health;
        if (_health >= _maxHealth) {
            _health = _maxHealth;
        }
        if (!_healingParticle.activeInHierarchy) {
            _healingParticle.SetActive(true);
        }
        _healingParticle.GetComponent<ParticleSystem>().Play();
        _progressBar.AnimateProgress(_health, _maxHealth, 0.5f);
        ReactToHeal();

        AudioManager.Instance.Events.gameplaySFX.hudHealPatient.Play();
    }

    private void ReactToHeal () {
        // Half of all heals skip the reaction; otherwise, and only from the default idle state,
        // one of the triggers heal1 to heal3 is picked.
        if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f) {
            return;
        }

        if (_modelAnimator.GetCurrentAnimatorStateInfo(0).IsName("patient_idleDefault")) {
            // The integer overload of Random.Range excludes its upper bound, so index is 0, 1 or
            // 2.
            int index = UnityEngine.Random.Range(0, 3);
            _modelAnimator.SetTrigger("heal" + (index + 1));
        }
    }

    public void EndGame () {
        _modelAnimator.SetTrigger("wake1");
    }

    public void SetHealth (int health, int maxHealth) {
        // Only the bar changes; the stored health stays as it was.
        _progressBar.SetProgress(health, maxHealth);
    }
}
