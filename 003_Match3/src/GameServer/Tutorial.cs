/*
 * Reads the player's match record from the game server's state API for slot 0, while the three
 * tutorial queries return false. The API handle is fetched once the server manager reports ready
 * and is then kept for later calls.
 */
using UnityEngine;
using Archon.SwissArmyLib;


namespace GameServer
{
    public static class Tutorial
    {
        private static GameServerManager.GameStateApi _gs = null;
        /// <summary>
        /// Stays null and is re-requested on each access until GameServerManager.IsReady is true;
        /// after that the first handle obtained is reused.
        /// </summary>
        private static GameServerManager.GameStateApi gs
        {
            get
            {
                if( _gs == null && GameServerManager.IsReady)
                {
                    _gs = GameServerManager.Instance.GetGameStateApi(0);
                }

                return _gs;
            }
        }

        public static bool HasTutorialMatchLeft()
        {
            return false;
        }

        public static bool IsActive() 
        {
            return false;
        }

        public static bool PostMatchResults() 
        {
            return false;
        }

        public static int GetMatchCount()
        {
            int result = 0;
            // Before the server is ready this returns 0 instead of touching gs.
            if( GameServerManager.IsReady)
            {
                result = gs.Match.GetMatchRecord().GamesPlayed;
            }
            return result;
        }

        public static int GetCurrentMatchId()
        {
            // Gives the same GamesPlayed count as GetMatchCount, but without the readiness check.
            return gs.Match.GetMatchRecord().GamesPlayed;
        }
    }
}
