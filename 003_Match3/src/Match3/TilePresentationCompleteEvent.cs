namespace Match3
{
    /// <summary>
    /// Raised once by every counted tile presentation (a move, fall or scale tween, or a timed
    /// wait) when it ends; the board moves to its next phase after the last one.
    /// </summary>
    public class TilePresentationCompleteEvent : EventManager.BaseEvent
    {
    }
}
