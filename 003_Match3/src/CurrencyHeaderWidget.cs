/*
 * Shows the balance of one configured currency in a header and keeps it current. On first use,
 * AttemptInit fetches game state API 0, maps the currency key to currencyText in lookup and draws
 * the balance. While enabled, the widget listens for balance-change events and redraws changed
 * keys that have a text in lookup. SetCurrency skips any value equal to the last one shown.
 * StartPresentCurrencyChange rewinds the display to the pre-change balance, counts it up as the
 * icon animation runs, and then forces the final value. Subclasses change the number format
 * through SetText.
 */
using Match3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameServer;
using DG.Tweening;
using dortelor.tech;

public class CurrencyHeaderWidget : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI currencyText;
	[SerializeField]
	private Image currencyImage;

	// We hash the lookup values to their text to optimize number changes rollover for larger numbers
	private hhDictionary<string, TextMeshProUGUI> lookup = new hhDictionary<string, TextMeshProUGUI>();

	[SerializeField]
	[StringInList( "Regular", "UpgradeA", "UpgradeB", "GachaToken", "Energy" )]
	private string currencyType = GameServer.StaticCurrencies.Regular;
	private GameServerManager.GameStateApi gamestate;

	/// <summary>
	/// Sentinel that no real balance is expected to equal, so the first SetCurrency call always
	/// draws, even for a balance of 0.
	/// </summary>
	private int currencyValue = int.MinValue;

	protected virtual void Start() {
		AttemptInit();
	}

	protected virtual void OnDestroy() {
	}

	/// <summary>
	/// Runs its body once, because gamestate stays set afterwards. It is called from Start,
	/// SetCurrency and StartPresentCurrencyChange, so each of them works even if it is reached
	/// before Start.
	/// </summary>
	private void AttemptInit() {
		if( gamestate == null ) {
			gamestate = GameServerManager.Instance.GetGameStateApi( 0 );
			lookup[currencyType.ToString()] = currencyText;
	
			RefreshCurrencyText();
		}
	}

	private void RefreshCurrencyText() {
		foreach( var kvp in lookup ) {
			SetCurrency( kvp.Key, gamestate.Currency.GetBalance( kvp.Key ) );
		}
	}

	/// <summary>
	/// Unity runs OnEnable before Start, so on the first enable lookup is still empty and the
	/// refresh loop does nothing, without touching the still-null gamestate; Start then draws the
	/// real value.
	/// </summary>
	protected virtual void OnEnable() {
		CurrencyData.onCurrencyBalanceChanged += OnCurrencyBalanceChanged;
		RefreshCurrencyText();
	}

	protected virtual void OnDisable() {
		CurrencyData.onCurrencyBalanceChanged -= OnCurrencyBalanceChanged;
	}

	/// <summary>
	/// Only keys in the change set are redrawn, each read from the new balance with 0 when the key
	/// is absent.
	/// </summary>
	private void OnCurrencyBalanceChanged( string userId, CurrencyDict previousBalance, CurrencyDict newBalance, CurrencyDict change ) {
		foreach( var kvp in change ) {
			SetCurrency( kvp.Key, newBalance.get( kvp.Key, 0 ) );
		}
	}

	protected virtual void SetText( TextMeshProUGUI text, int value ) {
		text.SetText( value.ToString() );
	}
	
	/// <summary>
	/// The early compare against currencyValue avoids re-formatting for repeated values. The
	/// compare against the existing string skips SetText when the label already reads the same.
	/// </summary>
	private void SetCurrency( string currencyKey, int value ) {
		if( value != currencyValue ) {
			AttemptInit();

			TextMeshProUGUI text = lookup.get( currencyKey, null );
			if( text != null ) {
				currencyValue = value;
	
				if( text.text != value.ToString() ) {
					SetText( text, value );
				}
			}
		}
	}

	// This happens after the fact, change has already been applied
	public void StartPresentCurrencyChange( int change, Vector3 startPosition ) {
		AttemptInit();
		
		// The balance has already been updated, so subtracting change recovers the old count.
		// Example: balance 120, change 20 gives oldCount 100 and newCount 120; the label drops to
		// 100 and climbs back toward 120.
		int oldCount = gamestate.Currency.GetBalance( currencyType.ToString() ) - change;

		int newCount = oldCount + change;

		SetCurrency( currencyType, oldCount );

		// Each run of the first callback shows one more than the last value shown. The second
		// callback then sets the exact target and punches both icon and text.
		currencyImage.transform.DOTweenExplodeAndSeek( startPosition, newCount - oldCount, 0.8f, 0.8f, () => {
			SetCurrency( currencyType, currencyValue + 1 );
		}, () => {
			SetCurrency( currencyType, newCount ); // In case it still failed ( due to roll over failing )
			currencyImage.transform.DOPunchScale( Vector3.one * 0.2f, .3f, 10, 1 );
			currencyText.transform.DOPunchScale( Vector3.one * 0.2f, .3f, 10, 1 );
		} );		
	}

	public void OnCurrencyClicked() {
		// Cases match the StaticCurrencies string constants; any other currencyType opens no
		// popup. Energy uses a plain label instead of icon text.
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
