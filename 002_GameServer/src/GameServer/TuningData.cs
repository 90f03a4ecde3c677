/*
 * Root of the game's tuning settings, with one property per area from energy to prices. Under
 * default Newtonsoft.Json settings, the lowercase property names are used unchanged as the section
 * keys.
 */
using Newtonsoft.Json;
using System;

namespace GameServer
{
	[Serializable]
	public class TuningData
	{
        public EnergyTuningData energy { get; set; }
        public PuzzlesTuningData puzzles { get; set; }
        public DoctorsTuningData doctors { get; set; }
        public CrateTuningData crates { get; set; }
        public CardsTuningData cards { get; set; }
        public RankTuningData rank { get; set; }
        public MatchTuningData match { get; set; }
        public BotsTuningData bots { get; set; }
		public TournamentTuningData tournaments { get; set; }
        public TutorialTuningData tutorial { get; set; }
        public UserConfigTuningData userConfig { get; set; }
        public PricesTuningData prices { get; set; }
    }
}
