/*
 * Adds DOTween helpers for UI motion. DOTweenToRectTransform moves a RectTransform and its anchors
 * toward another one's. DOTweenExplodeAndSeek spawns copies of a transform that burst outward and
 * then fly back to it. DOScrollTo scrolls a ScrollRect's content vertically so a target lands at a
 * chosen fraction of the viewport height. The first two return their sequence for the caller to
 * chain or kill.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public static class RectTransformExtension
{
    public static Sequence DOTweenToRectTransform(this RectTransform transform, RectTransform target, float time)
    {
        Sequence mySequence = DOTween.Sequence();
        // The tweens are joined, so the world move and the three anchor tweens run in parallel
        // over the same time.
        mySequence.Join(transform.DOMove(target.position, time))
            .Join(transform.DOAnchorPos(target.anchoredPosition, time))
            .Join(transform.DOAnchorMin(target.anchorMin, time))
            .Join(transform.DOAnchorMax(target.anchorMax, time));

        return mySequence;
    }

    public static Tween DOTweenExplodeAndSeek(this Transform targetTransform, Vector3 startPosition, int delta, 
            float explodeTime, float seekTime, TweenCallback onItemReachedTarget, TweenCallback onAnimationComplete)
    {
        Sequence mySequence = DOTween.Sequence();
        // This is never reassigned, so each copy is parented beside the original. Each copy flies
        // to the original's position as read when its tween is built, so later moves of the
        // original are not followed.
        Transform previousTransform = targetTransform;
        for(int i=0; i < delta; ++i)
        {
            Sequence dotSequence = DOTween.Sequence();
            Transform dotTransform = GameObject.Instantiate(targetTransform, startPosition, Quaternion.identity, previousTransform.parent);

            // The offset is relative and lies within 200 units on x and y, lasting explodeTime
            // ±15%; for example, an explodeTime of 1 gives 0.85 to 1.15 seconds.
            dotSequence.Append(dotTransform.DOMove(Random.insideUnitCircle * 200f, Random.Range(explodeTime * 0.85f, explodeTime * 1.15f))
                .SetEase(Ease.OutCubic).SetRelative());
            // The seek duration varies by ±20% of seekTime.
            dotSequence.Append(dotTransform.DOMove(previousTransform.position, Random.Range(seekTime * 0.8f, seekTime * 1.2f))
                .SetEase(Ease.InCubic).OnComplete (() => 
                {
                    // This fires once per copy, and then the copy destroys itself.
                    onItemReachedTarget?.Invoke();
                    GameObject.Destroy(dotTransform.gameObject);
                }));

            // The copies run in parallel, so the sequence lasts as long as the slowest one.
            mySequence.Join(dotSequence);
        }

        // Runs after the last copy lands; when delta is zero or less it is the only step.
        mySequence.AppendCallback(onAnimationComplete);

        return mySequence;
    }

    public static void DOScrollTo(this ScrollRect scrollRect, RectTransform target, float targetT, float time, Ease ease, bool resetPos = true)
    {
        RectTransform contentPanelTransform = scrollRect.content;
        RectTransform scrollRectTransform = scrollRect.transform as RectTransform;
        Rect scrollRectRect = scrollRectTransform.rect;

        if (resetPos)
        {
            // Places the content at half the viewport height before measuring, the same offset
            // that is added back after clamping.
            contentPanelTransform.anchoredPosition = new Vector2(contentPanelTransform.anchoredPosition.x, scrollRectRect.height * 0.5f);
        }

        // targetT is a fraction of the viewport height; for example, 0.25 with an 800-high
        // viewport adds 200.
        Vector2 targetInScroll = new Vector2(0, scrollRectRect.height * targetT);
        Vector2 targetInversePoint = scrollRectTransform.InverseTransformPoint(target.position);

        targetInScroll += targetInversePoint;
        // This is the content position, in viewport space, that brings the target to that point.
        Vector2 contentPanelAnchoredPos = (Vector2)scrollRectTransform.InverseTransformPoint(contentPanelTransform.position) - targetInScroll;

        Debug.Log(string.Format("scrollRectTransform.rect = {0}", scrollRectTransform.rect));
        Debug.Log(string.Format("targetInversePoint = {0}", targetInversePoint));
        Debug.Log(string.Format("target.anchoredPosition = {0}", target.anchoredPosition));
        Debug.Log(string.Format("targetInScroll = {0}", targetInScroll));
        Debug.Log(string.Format("contentPanel.anchoredPosition = {0}", contentPanelTransform.anchoredPosition));
        Debug.Log(string.Format("contentPanel.rect.height = {0}", contentPanelTransform.rect.height));

        // Keeps the scroll within the content: with content 2000 high and a viewport 800 high, y
        // stays between 0 and 1200.
        contentPanelAnchoredPos.y = Mathf.Clamp(contentPanelAnchoredPos.y, 0, contentPanelTransform.rect.height - scrollRectRect.height);
        contentPanelAnchoredPos.y += scrollRectRect.height * 0.5f;

        // Only y animates, and x keeps its current value.
        contentPanelTransform.DOAnchorPosY(contentPanelAnchoredPos.y, time).SetEase(ease);

        Debug.Log(string.Format("scrollTo contentPanelAnchorPos = {0}", contentPanelAnchoredPos));
    }
}
