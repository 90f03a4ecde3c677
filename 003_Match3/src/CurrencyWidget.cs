/*
 * Shows an amount of a given currency with its icon, for places that set the value directly rather
 * than follow the player's balance. SetCurrency picks the icon from UILookUp and keeps the type
 * for the click tooltip. It also calls Reset to restore full opacity and unit scale, so a widget
 * faded or scaled earlier is visible again. FadeAlpha tweens the icon and text alpha together and
 * finishes only when both tweens stop, which lets callers yield on it in a coroutine.
 */
using GameServer;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyWidget : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI _currencyText;
	[SerializeField]
	private Image _currencyImage;
	private string currencyType;
	/// <summary>
	/// Starts at int.MinValue so the first SetCurrency always writes the text.
	/// </summary>
	private int _value = int.MinValue;
	
	public void SetCurrency( string currencyType, int value ) {
		_currencyImage.sprite = UILookUp.GetCurrencyUIFor( currencyType );
		this.currencyType = currencyType;
		Reset( 1.0f );
		// The text is rewritten only when the number changes, but the icon, type and alpha are
		// refreshed on every call.
		if( value != _value ) {
			_value = value;
			_currencyText.text = _value.ToString();
		}
	}

	public IEnumerator FadeAlpha( float endValue, float duration ) {
		// Only alpha is changed on the copied color, so the tween target keeps the current RGB and
		// just fades; the text gets its own target the same way below.
		var tmp = _currencyImage.color;
		tmp.a = endValue;
		var t1 = DOTween.To(
			() => _currencyImage.color,
			c => _currencyImage.color = c,
			tmp,
			duration
		);

		tmp = _currencyText.color;
		tmp.a = endValue;
		var t2 = DOTween.To(
			() => _currencyText.color,
			c => _currencyText.color = c,
			tmp,
			duration
		);

		// Polls both tweens and resumes the caller once neither is playing.
		yield return Archon.SwissArmyLib.Coroutines.BetterCoroutines.WaitWhile(
			() => t1.IsPlaying() || t2.IsPlaying()
		);
	}

	public void Reset( float alphaValue ) {
		transform.localScale = Vector3.one;
		var col = _currencyImage.color;
		col.a = alphaValue;
		_currencyImage.color = col;
		col = _currencyText.color;
		col.a = alphaValue;
		_currencyText.color = col;
	}

	public void OnCurrencyClicked() {
		// Before SetCurrency runs, currencyType is null, which matches no case, so the click does
		// nothing.
		switch( currencyType ) {
			case StaticCurrencies.Regular:
				GenericPopupScreen.Show( Loc.GetCurrencyTextWithIcon( StaticCurrencies.Regular ), Loc.Get( "GENERIC_TOOLTIP_CURRENCY_REGULAR_DESC" ) );
				break;
			case StaticCurrencies.UpgradeA:
				GenericPopupScreen.Show( Loc.GetCurrencyTextWithIcon( StaticCurrencies.UpgradeA ), Loc.Get( "GENERIC_TOOLTIP_CURRENCY_UPGRADEA_DESC" ) );
				break;
			case StaticCurrencies.UpgradeB:
				GenericPopupScreen.Show( Loc.GetCurrencyTextWithIcon( StaticCurrencies.UpgradeB ), Loc.Get( "GENERIC_TOOLTIP_CURRENCY_UPGRADEB_DESC" ) );
				break;
			case StaticCurrencies.GachaToken:
				GenericPopupScreen.Show( Loc.GetCurrencyTextWithIcon( StaticCurrencies.GachaToken ), Loc.Get( "GENERIC_TOOLTIP_CURRENCY_GACHATOKEN_DESC" ) );
				break;
			case StaticCurrencies.Energy:
				GenericPopupScreen.Show( Loc.Get("CURRENCY_ENERGY_LABEL"), Loc.Get( "GENERIC_TOOLTIP_CURRENCY_ENERGY_DESC" ) );
				break;
		}
	}
}
