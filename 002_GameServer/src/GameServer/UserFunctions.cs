/*
 * Reads user facts from game state; the name returned is the user's Id.
 */
namespace GameServer
{
    public struct UserFunctions
    {
        readonly GameStateData gs;

        public UserFunctions(GameStateData gs)
        {
            this.gs = gs;
        }

        public static UserFunctions Create(GameStateData gs)
        {
            return new UserFunctions(gs);
        }

        public string GetName() { return gs.User.Id; }
        public bool HasChangedName() { return gs.User.HasChangedName; }
        /// <summary>
        /// The survey pip shows only before the survey is clicked and once the unlocked level
        /// passes 10, for example at 11.
        /// </summary>
        public bool ShowSurveyPip() { return !gs.User.hasClickedSurvey && gs.Puzzle.unlockedLevel > 10; }
    }
}
