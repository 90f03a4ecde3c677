using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Math = System.Math;

public class GoalUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private Image _image;

    [SerializeField]
    private GameObject _checkMark;

    // counting towards this value
    private int _goalValue;

    // the latest updated value of the goal counter
    private int _curValue;

    // default text of this goal if counter is lesser or equals to zero
    private string _description;

    // the goal
    private Match3.Goal _goal;
    public Match3.Goal Goal{ get {return _goal;}}

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    /// <summary>
    /// Rebinds this widget to a new goal and shows its starting state without playing the collect
    /// sound.
    /// </summary>
    public void ResetGoalUI(Match3.Goal goal)
    {
        _goal = goal;
        _goalValue = 0;
        _description = string.Empty;

        Texture2D texture = _goal.GetIcon();
        if(texture != null)
        {
            // Pivot at the centre and 100 pixels per unit; a new sprite is made on every reset.
            _image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }

        _goalValue = _goal.GetValue();
        _description = _goal.GetDisplayText();
        _curValue = 0;
        _checkMark.SetActive(false);
        UpdateGoalUIText(false);
    }

    /// <summary>
    /// Reads the counter that matches the goal type from the game state; unknown goal types leave
    /// the display untouched.
    /// </summary>
    public void UpdateGoalUI(Match3.GameState state)
    {
        int prevValue = _curValue;
        if(_goal is Match3.CollectCandyGoal)
        {
            Match3.CollectCandyGoal goal = (Match3.CollectCandyGoal)_goal;
            _curValue = state.collectedCandies[goal.candyType];
        }
        else if(_goal is Match3.CollectElementGoal)
        {
            Match3.CollectElementGoal goal = (Match3.CollectElementGoal)_goal;
            _curValue = state.collectedElements[goal.elementType];
        }
        else if(_goal is Match3.CollectSpecialBlockGoal)
        {
            Match3.CollectSpecialBlockGoal goal = (Match3.CollectSpecialBlockGoal)_goal;
            _curValue = state.collectedSpecialBlocks[goal.specialBlockType];
        }
        else if(_goal is Match3.CollectCollectableGoal)
        {
            Match3.CollectCollectableGoal goal = (Match3.CollectCollectableGoal)_goal;
            _curValue = state.collectedCollectables[goal.collectableType];
        }
        else if(_goal is Match3.ReachScoreGoal)
        {
            _curValue = state.score;
        }
        else if(_goal is Match3.DestroyAllChocolateGoal)
        {
            Match3.DestroyAllChocolateGoal goal = (Match3.DestroyAllChocolateGoal)_goal;
            // Chocolate clearing is a yes/no goal, so it counts as 1 or 0.
            _curValue = state.destroyedAllChocolates ? 1 : 0;
        }
        else { return; }
        // The collect sound plays only when the counter actually changed.
        UpdateGoalUIText(prevValue != _curValue);
    }

    private void UpdateGoalUIText(bool playCollectAudio = true)
    {
        // A negative goal value means a goal with no count: its description shows until the
        // counter exceeds zero.
        if(_goalValue >= 0)
        {
            // Clamped at zero so overshooting the goal never shows a negative number, e.g. goal 10
            // with 12 collected gives 0.
            int remaining = Math.Max(_goalValue - _curValue, 0);
            if(remaining > 0)
            {
                if(playCollectAudio)
                {
                    AudioManager.Instance.Events.gameplaySFX.hudCollectGoal.Play();
                }
                _text.SetText(remaining.ToString());
                _checkMark.SetActive(false);
            }
            else
            {
                _text.SetText(string.Empty);
                // The completion sound plays only on the first change into the completed state.
                if(!_checkMark.activeSelf)
                {
                    AudioManager.Instance.Events.gameplaySFX.hudCompleteGoal.Play();
                }
                _checkMark.SetActive(true);
            }
        }
        else
        {
            if(_curValue > 0)
            {
                _text.SetText(string.Empty);
                if(!_checkMark.activeSelf)
                {
                    AudioManager.Instance.Events.gameplaySFX.hudCompleteGoal.Play();
                }
                _checkMark.SetActive(true);
            }
            else
            {
                _text.SetText(_description);
            }
        }
    }

    public Transform GetImageTransform()
    {
        return _image.transform;
    }
}
