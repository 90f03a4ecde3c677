using System;
using System.Collections.Generic;
using DG.Tweening;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One box of the loot screen. A tap on a closed box asks the loot screen to open it (one gacha
/// token); the opened box shows what it gave: a doctor through the screen's render container (a
/// doctor new to the player also gets the unlocked popup), or a currency.
/// </summary>
public class LootBox : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private GameObject _closedGroup;
    [SerializeField] private GameObject _openedGroup;
    [SerializeField] private GameObject _highlight;
    [SerializeField] private RewardItemUI _currencyReward;
    [SerializeField] private RawImage _doctorImage;
    [SerializeField] private TextMeshProUGUI _doctorNameText;

    private DoctorRenderContainer _doctorRenderContainer;
    private bool _opened;

    public bool interactable
    {
        get { return _button.interactable; }
        set { _button.interactable = value; }
    }

    /// <summary>
    /// Closes the box for a new result; doctors it gives are shown through renderContainer.
    /// </summary>
    public void Reset(DoctorRenderContainer renderContainer)
    {
        _doctorRenderContainer = renderContainer;
        _opened = false;

        _closedGroup.SetActive(true);
        _openedGroup.SetActive(false);
        _highlight.SetActive(false);
        _currencyReward.gameObject.SetActive(false);
        _doctorImage.gameObject.SetActive(false);
        _doctorImage.texture = null;
        _doctorNameText.SetText("");
        transform.localScale = Vector3.one;
        interactable = true;
    }

    /// <summary>
    /// Without a token nothing opens; the player is told what the tokens are for.
    /// </summary>
    public void OnLootBoxPressed()
    {
        if (_opened || !interactable)
            return;

        LootScreen lootScreen = Menu<LootScreen>.Instance;
        var ownedBefore = new HashSet<string>(lootScreen.gamestate.Doctors.OwnedDoctors());

        GameServer.RewardItem rewardItem = null;
        if (!lootScreen.TryOpenLootBox(ref rewardItem))
        {
            Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonLocked.Play();
            GenericPopupScreen.Show(Loc.GetCurrencyTextWithIcon("GachaToken"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_GACHATOKEN_DESC"));
            return;
        }

        _opened = true;
        interactable = false;
        _closedGroup.SetActive(false);
        _openedGroup.SetActive(true);
        Singleton<AudioManager>.Instance.Events.matchResultsScreen.rewardsMedicineOpen.Play();

        if (rewardItem.Doctors != null && rewardItem.Doctors.Count > 0)
        {
            ShowDoctor(rewardItem.Doctors[0], !ownedBefore.Contains(rewardItem.Doctors[0].Item1));
        }
        else if (rewardItem.Currency != null)
        {
            ShowCurrency(rewardItem.Currency);
        }
    }

    private void ShowDoctor(Tuple<string, int> doctor, bool isNew)
    {
        string doctorId = doctor.Item1;
        Singleton<AudioManager>.Instance.Events.matchResultsScreen.rewardsDoctor.Play();

        _doctorNameText.SetText(GameServerManager.Tuning.doctors.Doctors[doctorId].Name.Replace('\n', ' '));
        if (_doctorRenderContainer != null)
        {
            _doctorRenderContainer.CreateDoctorModel(doctorId);
            _doctorImage.texture = _doctorRenderContainer.renderTexture;
            _doctorImage.gameObject.SetActive(true);
        }

        if (isNew)
        {
            DoctorUnlockedPopupScreen.Show(doctorId);
        }
    }

    /// <summary>
    /// Shows the first positive currency of the reward.
    /// </summary>
    private void ShowCurrency(CurrencyDict currency)
    {
        foreach (KeyValuePair<string, int> reward in currency)
        {
            if (reward.Value <= 0)
                continue;

            Singleton<AudioManager>.Instance.Events.matchResultsScreen.rewardsGold.Play();
            _currencyReward.SetRewardItemUI(reward.Key, reward.Value);
            _currencyReward.gameObject.SetActive(true);
            return;
        }
    }

    /// <summary>
    /// Draws attention to an opened box and what it gave; a closed box is left alone.
    /// </summary>
    public void HighlightOpened()
    {
        if (!_opened)
            return;

        _highlight.SetActive(true);
        transform.DOPunchScale(Vector3.one * 0.2f, .3f, 10, 1);
    }
}
