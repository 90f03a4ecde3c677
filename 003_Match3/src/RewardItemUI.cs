/*
 * Displays one reward as a currency sprite and an "x"-prefixed quantity, for example "x5", and on
 * click opens a localized tooltip popup for the stored reward id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardItemUI : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    [SerializeField]
    private TextMeshProUGUI _quantity;
    // represents a reward id
    private string rewardType;

    /// <summary>
    /// Sets the reward to the RewardItemUI
    /// </summary>
    /// <param name="id">A reward id</param>
    /// <param name="quantity">The value of the reward</param>
    public void SetRewardItemUI(string id, int quantity)
    {
        this.rewardType = id;
        // The lookup throws for an id with no currency sprite configured.
        _image.sprite = UILookUp.GetCurrencyUIFor(id);
        _quantity.SetText(string.Format("x{0}", quantity.ToString()));
    }

    public void OnCurrencyClicked() {
        // Ids other than these five open no popup.
        switch (rewardType) {
            case "Regular":
                GenericPopupScreen.Show(Loc.GetCurrencyTextWithIcon("Regular"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_REGULAR_DESC"));
                break;
            case "UpgradeA":
                GenericPopupScreen.Show(Loc.GetCurrencyTextWithIcon("UpgradeA"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_UPGRADEA_DESC"));
                break;
            case "UpgradeB":
                GenericPopupScreen.Show(Loc.GetCurrencyTextWithIcon("UpgradeB"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_UPGRADEB_DESC"));
                break;
            case "GachaToken":
                GenericPopupScreen.Show(Loc.GetCurrencyTextWithIcon("GachaToken"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_GACHATOKEN_DESC"));
                break;
            case "Energy":
                // Energy uses a plain localized label as the title instead of the
                // currency-with-icon text of the other cases.
                GenericPopupScreen.Show(Loc.Get("CURRENCY_ENERGY_LABEL"), Loc.Get("GENERIC_TOOLTIP_CURRENCY_ENERGY_DESC"));
                break;
        }
    }
}
