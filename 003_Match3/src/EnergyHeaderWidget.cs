/*
 * Extends the currency header to show energy as "current/max" plus a countdown to the next energy.
 * It subscribes to EnergySystem in Start and unsubscribes only in OnDestroy, so the timer keeps
 * receiving updates while the widget is disabled. Ticks fill the localized label's {0} with the
 * remaining time as minutes:seconds, and the finish event clears the timer text.
 */
using System;
using GameServer;
using Match3;
using TMPro;
using UnityEngine;

public class EnergyHeaderWidget : CurrencyHeaderWidget {

	[SerializeField]
	private TextMeshProUGUI timerText;

	private String nextLifeString;

	protected override void SetText( TextMeshProUGUI text, int value ) {
		// Example: value 3 with MaxCount 5 gives "3/5".
		string valueText = string.Format( "{0}/{1}", value, GameServerManager.Tuning.energy.MaxCount );
		text.SetText( valueText );
	}

	protected override void Start() {
		base.Start();

		nextLifeString = Loc.Get( "NOT_ENOUGH_ENERGY_LABEL" );

		EnergySystem.Subscribe( OnEnergyChange, OnEnergyFinish );
	}

	protected override void OnDestroy() {
		EnergySystem.Unsubscribe( OnEnergyChange, OnEnergyFinish );

		base.OnDestroy();
	}

	private void UpdateEnergyText( TimeSpan? ts, int energyCount ) {
		if( ts != null ) {
			// The m\:ss format turns 125 seconds into "2:05"; minutes above 59 are not shown
			// because hours are left out.
			timerText.text = string.Format( nextLifeString, ts.Value.ToString( @"m\:ss" ) );
		} else {
			timerText.text = string.Empty;
		}
	}

	private void OnEnergyChange( TimeSpan ts, int energyCount ) {
		UpdateEnergyText( ts, energyCount );
	}

	private void OnEnergyFinish( int energyCount ) {
		UpdateEnergyText( null, energyCount );
	}
}
