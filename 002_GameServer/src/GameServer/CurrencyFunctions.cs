/*
 * Wraps the player's currency balance held in GameStateData: affordability checks read the
 * balance, while additions and subtractions go through the currency state keyed by the user's id.
 * It also converts amounts into regular currency using tuned rates.
 */
using dortelor.tech;

namespace GameServer
{
	public struct CurrencyFunctions
	{
		private readonly	GameStateData   gs; 
		private TuningData tuning; 

		public CurrencyFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static CurrencyFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new CurrencyFunctions( gs, tuning ); 
		}

		public bool CanAfford( CurrencyDict cost )
		{
			return gs.Currency.balance.SufficientFunds( cost );
		}

		public bool CanAfford( string currencyKey, int amt )
		{
			return gs.Currency.balance.SufficientFunds( currencyKey, amt );
		}

		internal void SubtractFromBalance( CommandContext context, CurrencyDict amount )
		{
			gs.Currency.SubtractFromBalance( gs.User.Id, amount );
		}

		internal void SubtractFromBalance( CommandContext context, string currency, int amount )
		{
			gs.Currency.SubtractFromBalance( gs.User.Id, new CurrencyDict( currency, amount ) );
		}

		internal void AddToBalance(CommandContext context, string currency, int amount)
		{
			gs.Currency.AddToBalance(gs.User.Id, new CurrencyDict(currency, amount));
		}

		internal void AddToBalance(CommandContext context, CurrencyDict amount)
		{
			gs.Currency.AddToBalance(gs.User.Id, amount);
		}

		/// <summary>
		/// Builds a new CurrencyDict from the balance instead of returning the balance object
		/// itself.
		/// </summary>
		public CurrencyDict GetCopyOfBalance()
		{
			return new CurrencyDict( gs.Currency.balance );
		}

		public int GetBalance( string currencyKey )
		{
			return gs.Currency.balance.get( currencyKey );
		}

		/// <summary>
		/// Converts with the tuned rate, truncates to int and rounds up to the next multiple of
		/// ten. Example: 37 at rate 1.5 gives 55.5, which truncates to 55 with remainder 5, so the
		/// result is 60. A result already ending in zero is returned unchanged, and an unknown
		/// currency key returns -1.
		/// </summary>
		public int GetConvertedRegularCurrencyAmount( string currencyKeyToConvert, int amount )
		{
			if(tuning.prices.RegularCurrencyConversion.ContainsKey( currencyKeyToConvert ) )
			{
				float conversionAmount = tuning.prices.RegularCurrencyConversion[ currencyKeyToConvert ];

				int convertedAmount = (int)(amount * conversionAmount );
				int remainder = convertedAmount % 10;

				if( remainder > 0 )
				{
					return convertedAmount + (10 - remainder);
				}
				else
				{
					return convertedAmount;
				}
			}
			return -1;
		}
	}
}
