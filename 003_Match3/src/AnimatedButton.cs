using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A Button that plays its press animation first and invokes onClick once the animation has had
/// time to show, through a coroutine.
/// </summary>
public class AnimatedButton : Button
{
    [SerializeField]
    protected Animator _animator;

    /// <summary>
    /// Seconds between the press animation's start and the click action.
    /// </summary>
    [SerializeField]
    private float _onClickDelay = 0.1f;

    protected override void Awake()
    {
        base.Awake();
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        Press();
    }

    protected virtual void Press()
    {
        if (!IsActive() || !interactable)
        {
            return;
        }
        BetterCoroutines.Start(InvokeOnClickAction());
    }

    /// <summary>
    /// Triggers the press animation, waits the click delay, then invokes onClick if the button is
    /// still active.
    /// </summary>
    protected IEnumerator InvokeOnClickAction()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Pressed");
        }

        yield return BetterCoroutines.WaitForSeconds(_onClickDelay);

        if (this != null && IsActive())
        {
            onClick.Invoke();
        }
    }
}
