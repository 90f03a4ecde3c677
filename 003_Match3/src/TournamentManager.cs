/*
 * Endless coroutine that polls tournament state once per second. When the current tournament is
 * complete it creates a new weekly tournament with a Golden daily trophy type, then it reports
 * completed tournaments through the callback. Both checks run on every tick, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Archon.SwissArmyLib;
using Archon.SwissArmyLib.Coroutines;
using Archon.SwissArmyLib.Events;
using Archon.SwissArmyLib.Utils;
using DG.Tweening;
using UnityEngine;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
using GameServer;

using GameEvents;
using Archon.SwissArmyLib.Automata;

public static class TournamentManager
{
    public static IEnumerator Update(
        GameServerManager.GameStateApi gs,
        System.Action onTournamentCompletedCallback)
    {
        while (true)
        {
            // Check for new weekly tournament
            if (gs.Tournaments.IsComplete())
            {
                // Creation runs before the completed check, so a new tournament exists by the time
                // the callback is invoked.
                var createTournamentCommand = new GameServer.CommandApi.CreateWeeklyTournament(TournamentStateData.DailyTrophyType.Golden);
                gs.ExecuteCommand(createTournamentCommand);
            }

            // Check for newly completed weekly tournaments
            if (gs.Tournaments.HasCompletedTournaments())
            {
                // Invoked on every tick while completed tournaments remain, not once per
                // completion, so repeated calls must be harmless.
                onTournamentCompletedCallback?.Invoke();
            }

            yield return BetterCoroutines.WaitForSeconds(1f);
        }
    }
}
