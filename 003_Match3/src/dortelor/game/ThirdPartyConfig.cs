/*
 * Values for third-party services: a leaderboard id, a game id taken from SkyConfig, the store
 * vendor, a team id and a fallback font resource path.
 */
namespace dortelor.game
{
	public static class ThirdPartyConfig
	{
		public const string WINS_LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";

		public static string GameId
		{ get { return SkyConfig.gameID; } }
		
		public static string Vendor
		{ get { return "GooglePlay"; } }

		public static string GetTeamId()
		{
			return "";
		}

		public static string FallbackFontResourcePath = "dortelor/fonts/AVENGEANCE MIGHTIEST AVENGER_0 SDF";

	}
}
