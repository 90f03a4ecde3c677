using System;
using MenuSystem;
using TMPro;
using UnityEngine;

/// <summary>
/// Notification pip: shows the count that its delegate gives (for example the new doctors of one
/// colour) and hides when it is zero or there is no delegate. It recounts whenever its menu opens
/// or refreshes.
/// </summary>
public class PipWidget : GameMenuWidget
{
    [SerializeField] private GameObject _pip;
    [SerializeField] private TMP_Text _countText;

    public Func<int> _getPipCountDelegate;

    protected override void OnOpen()
    {
        UpdatePip();
    }

    protected override void OnRefresh()
    {
        UpdatePip();
    }

    public void UpdatePip()
    {
        int count = _getPipCountDelegate != null ? _getPipCountDelegate() : 0;

        _pip.SetActive(count > 0);
        if (_countText != null)
        {
            _countText.text = count.ToString();
        }
    }
}
