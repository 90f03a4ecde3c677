/*
 * Loops a pointer through a swipe gesture with a DOTween sequence. It moves _swipeDistance along
 * _direction over _swipeDuration, returns over _returnDuration, and repeats. The sequence is built
 * on the first enable from the current local position, paused on disable and resumed on the next
 * enable. Reset kills it so that the next enable builds it again from wherever the pointer now is.
 */
using DG.Tweening;
using UnityEngine;

public class PointerSwipe : MonoBehaviour
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    public Direction _direction;
    public float _swipeDistance;
    public float _swipeDuration;
    public float _returnDuration;

    private Sequence tween = null;

    private void OnEnable()
    {
        if (tween == null)
        {
            Vector3 swipeVector = new Vector3();

            switch (_direction)
            {
                case Direction.Left:
                    swipeVector.Set(-_swipeDistance, 0, 0);
                    break;

                case Direction.Right:
                    swipeVector.Set(_swipeDistance, 0, 0);
                    break;

                case Direction.Up:
                    swipeVector.Set(0, _swipeDistance, 0);
                    break;

                case Direction.Down:
                    swipeVector.Set(0, -_swipeDistance, 0);
                    break;
            }

            tween = DOTween.Sequence();
            // Both target positions are fixed when the sequence is built, so moving the pointer
            // later does not change the swipe's path until Reset is called.
            tween.Append(transform.DOLocalMove(transform.localPosition + swipeVector, _swipeDuration));
            tween.Append(transform.DOLocalMove(transform.localPosition, _returnDuration));
            // A loop count of -1 repeats the sequence with no end.
            tween.SetLoops(-1);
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

    public void Reset()
    {
        // The old tween is killed, so it no longer moves the pointer.
        if (tween != null)
        {
            tween.Kill();
        }
        tween = null;
    }

    private void OnDestroy()
    {
        Reset();
    }
}
