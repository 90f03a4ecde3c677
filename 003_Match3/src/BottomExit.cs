/*
 * Toggles an exit highlight by firing the animator's Highlight or Idle trigger.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BottomExit : MonoBehaviour
{
    [SerializeField]
    private Animator _animatior;

    public void SetHighlight(bool enable)
    {
        _animatior.SetTrigger(enable ? "Highlight" : "Idle");
    }
}
