/*
 * Player identity and flags; Create builds Id from the tuning's IdPrefix, an underscore and
 * context.r.Next(), e.g. prefix p and 42 give p_42.
 */
namespace GameServer
{
    public class UserData 
    {
        public string Id { get; set; }
        public bool HasChangedName;
        public bool hasClickedSurvey;
        internal void Create(CommandContext context)
        {
            Id = $"{context.tuning.userConfig.IdPrefix}_{context.r.Next()}";
            HasChangedName = false;
            hasClickedSurvey = false;
        }
    }
}
