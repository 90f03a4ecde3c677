using DG.Tweening;
using UnityEngine;


/// <summary>
/// Loops a local jump forever while enabled and pauses it when disabled, resuming from where it
/// stopped.
/// </summary>
public class Bounce : MonoBehaviour
{
    [SerializeField]
    private float _jumpPower;
    [SerializeField]
    private float _duration;
    [SerializeField]
    private int _jumpCount;

    private Sequence tween;

    private void OnEnable()
    {
        if (tween == null)
        {
            // Jumps from the current local position, so the start point is captured at the first
            // enable only.
            tween = transform.DOLocalJump(transform.localPosition, _jumpPower, _jumpCount, _duration).SetLoops(-1);
        }
        else
        {
            tween.Play();
        }        
    }

    private void OnDisable()
    {
        if (tween != null)
        {
            tween.Pause();
        }
    }

    /// <summary>
    /// Kills the tween so the next enable builds a new one from the current position.
    /// </summary>
    public void Reset()
    {
        if (tween != null)
        {
            tween.Kill();
        }
        tween = null;
    }
}
