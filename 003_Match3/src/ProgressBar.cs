using System;
using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A filled bar with a preview fill behind it and a "current/max" label. AnimateProgress moves the
/// fill at a steady speed; a newer animation or a SetProgress cancels the running one.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image _fillImage;

    [SerializeField]
    private Image _previewImage;

    [SerializeField]
    private TextMeshProUGUI _progressText;

    private float _progress;

    private int _animationId = -1;
    private Action _onAnimationCancelled;

    /// <summary>
    /// Shows a fraction of the bar (0..1) at once; the label is left as it is.
    /// </summary>
    public void SetProgress(float progress)
    {
        CancelAnimation();
        ShowProgress(Mathf.Clamp01(progress));
    }

    /// <summary>
    /// Shows current out of max at once, with the label "current/max".
    /// </summary>
    public void SetProgress(int current, int max)
    {
        CancelAnimation();
        ShowProgress(Fraction(current, max));
        SetProgressText(FormatProgress(current, max));
    }

    public void SetPreview(int current, int max)
    {
        if (_previewImage != null)
        {
            _previewImage.fillAmount = Fraction(current, max);
        }
    }

    public void SetProgressText(string text)
    {
        if (_progressText != null)
        {
            _progressText.SetText(text);
        }
    }

    /// <summary>
    /// Moves the fill from where it shows now to current out of max, taking timeToAnimateFull for
    /// a whole bar, and returns how long this move takes. onCompleted runs when the move ends with
    /// the bar full; onCancelled runs if a newer animation or a SetProgress stops it first.
    /// </summary>
    public float AnimateProgress(int current, int max, float timeToAnimateFull, Action onCompleted = null, Action onCancelled = null)
    {
        CancelAnimation();

        float target = Fraction(current, max);
        float duration = Mathf.Abs(target - _progress) * timeToAnimateFull;
        SetProgressText(FormatProgress(current, max));

        _onAnimationCancelled = onCancelled;
        _animationId = BetterCoroutines.Start(AnimateAsync(_progress, target, duration, onCompleted));
        return duration;
    }

    private IEnumerator AnimateAsync(float from, float to, float duration, Action onCompleted)
    {
        float elapsed = 0f;
        // The first step waits a frame, so the callbacks never run inside AnimateProgress.
        do
        {
            yield return null;
            elapsed += Time.deltaTime;
            ShowProgress(duration > 0f ? Mathf.Lerp(from, to, elapsed / duration) : to);
        }
        while (elapsed < duration);

        _animationId = -1;
        _onAnimationCancelled = null;
        if (onCompleted != null && _progress >= 1f)
        {
            onCompleted();
        }
    }

    private void CancelAnimation()
    {
        if (_animationId < 0)
        {
            return;
        }
        BetterCoroutines.Stop(_animationId);
        _animationId = -1;

        Action onCancelled = _onAnimationCancelled;
        _onAnimationCancelled = null;
        if (onCancelled != null)
        {
            onCancelled();
        }
    }

    private void OnDestroy()
    {
        // A destroyed bar stops its animation without calling back.
        if (_animationId >= 0)
        {
            BetterCoroutines.Stop(_animationId);
            _animationId = -1;
            _onAnimationCancelled = null;
        }
    }

    private void ShowProgress(float progress)
    {
        _progress = progress;
        if (_fillImage != null)
        {
            _fillImage.fillAmount = progress;
        }
    }

    private static float Fraction(int current, int max)
    {
        return max > 0 ? Mathf.Clamp01((float)current / max) : 0f;
    }

    private static string FormatProgress(int current, int max)
    {
        return string.Format("{0}/{1}", current, max);
    }
}
