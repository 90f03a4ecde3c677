/*
 * Reports energy: the current count is the "Energy" currency balance, and the next drop time is
 * the stored timestamp plus the tuned interval.
 */
namespace GameServer
{
	public struct EnergyFunctions
	{
		private GameStateData gs; 
		private TuningData tuning;
		
		public EnergyFunctions( GameStateData gs, TuningData tuning )
		{
			this.gs = gs;
			this.tuning = tuning;
		}

		public static EnergyFunctions Create( GameStateData gs, TuningData tuning )
		{
			return new EnergyFunctions( gs, tuning );
		}

		public int GetCurrentEnergyCount()
		{
			return CurrencyFunctions.Create( gs, tuning ).GetBalance( "Energy" ); 
		}

		private long GetTimeStamp()
		{
			return gs.Energy.TimeStamp;
		}
		
		// returns the UTC server time that the next energy drop will occur
		public System.DateTime GetNextEnergyTime()
		{
			// The stored timestamp is read as UTC DateTime ticks, and TimeToNext is added as
			// seconds.
			System.DateTime prevTime = new System.DateTime( GetTimeStamp(), System.DateTimeKind.Utc );
			return prevTime.AddSeconds( tuning.energy.TimeToNext );
		}
	}
}
