/*
 * Gives read access to the result record of the last match held in game state, and to the tuning
 * data passed in when the struct was created.
 */
namespace GameServer
{
	public struct MatchFunctions
    {
	    private readonly GameStateData gs;
	    private TuningData tuning;

	    public MatchFunctions( GameStateData gs, TuningData tuning )
        {
	        this.gs = gs;
	        this.tuning = tuning;
        }

	    public static MatchFunctions Create( GameStateData gs, TuningData tuning )
        {
	        return new MatchFunctions( gs, tuning );
        }

        
        public MatchRecord GetMatchRecord()
        {
            return gs.MatchResult.result;
        }

		public TuningData GetTuningData()
		{
			return tuning; 
		}
    }
}
