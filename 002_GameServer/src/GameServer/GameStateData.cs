/*
 * Root of the per-player state the server stores, with one field per game system. CreateEmpty
 * returns an instance with every field null; sections such as User, Energy and Tutorial have their
 * own Create methods that fill them from a CommandContext.
 */
using dortelor.tech;

namespace GameServer
{
    /// <summary>
    /// defines and initializes global game state as stored by the server
    /// </summary>
    public class GameStateData
    {
        public UserData             User;
        public CurrencyData         Currency;
        public EnergyStateData      Energy;
        public PuzzleStateData      Puzzle;
        public DoctorsStateData     Doctors;
        public CrateStateData       Crates;
        public CardsStateData       Cards;
        public TrophyStateData      Trophies;
        public MatchInputStateData  MatchInput;
        public MatchResultStateData MatchResult;
        public TournamentStateData  WeeklyTournament;
        public TutorialStateData    Tutorial;


        public static GameStateData CreateEmpty()
        {
            return new GameStateData();
        }
    }
}
