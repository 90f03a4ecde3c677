using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Match3;

/// <summary>
/// Pooled popup that shows one compliment over the board: it grows in, stays a moment and goes back
/// to its pool (or is destroyed when it has none).
/// </summary>
public class ComplimentText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;

    [SerializeField]
    private Image _image;

    /// <summary>
    /// One sprite per compliment, in ComplimentType order.
    /// </summary>
    [SerializeField]
    private Sprite[] _complimentSprites;

    [SerializeField]
    private float _growTime = 0.25f;

    [SerializeField]
    private float _displayTime = 1.0f;

    private int _showId = -1;

    public void SetComplimentType(ComplimentType type)
    {
        if (_text != null)
        {
            _text.SetText(type.ToString() + "!");
        }
        if (_image != null && _complimentSprites != null && (int)type < _complimentSprites.Length)
        {
            _image.sprite = _complimentSprites[(int)type];
        }

        // A reused popup starts over.
        if (_showId >= 0)
        {
            BetterCoroutines.Stop(_showId);
        }
        DOTween.Kill(transform);
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, _growTime).SetEase(Ease.OutBack);
        _showId = BetterCoroutines.Start(ShowAsync());
    }

    private IEnumerator ShowAsync()
    {
        yield return BetterCoroutines.WaitForSeconds(_growTime + _displayTime);
        _showId = -1;
        Release();
    }

    private void Release()
    {
        DOTween.Kill(transform);
        PooledObject pooledObject = GetComponent<PooledObject>();
        if (pooledObject != null && pooledObject.pool != null)
        {
            pooledObject.pool.ReturnObject(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (_showId >= 0)
        {
            BetterCoroutines.Stop(_showId);
            _showId = -1;
        }
    }
}
