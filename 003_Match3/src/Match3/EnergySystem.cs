using System;
using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using GameServer;

namespace Match3
{
    /// <summary>
    /// Energy refill countdown over the server's energy state and tuning. While anyone is
    /// subscribed it ticks once a second: when energy below the maximum has come due it claims it
    /// with SetEnergyCount, then tells the subscribers the time to the next energy and the count, or
    /// only the count once energy is full.
    /// </summary>
    public static class EnergySystem
    {
        private static Action<TimeSpan, int> onCountdownUpdated;
        private static Action<int> onCountdownFinished;

        private static int? tickRoutineId;

        /// <summary>
        /// The subscribers get the current state at once, so a new one can show it without waiting
        /// for a tick.
        /// </summary>
        public static void Subscribe(Action<TimeSpan, int> updateCallback, Action<int> finishCallback)
        {
            onCountdownUpdated += updateCallback;
            onCountdownFinished += finishCallback;

            Tick();

            if (!tickRoutineId.HasValue)
            {
                tickRoutineId = BetterCoroutines.Start(TickEverySecond());
            }
        }

        public static void Unsubscribe(Action<TimeSpan, int> updateCallback, Action<int> finishCallback)
        {
            onCountdownUpdated -= updateCallback;
            onCountdownFinished -= finishCallback;

            if (onCountdownUpdated == null && onCountdownFinished == null && tickRoutineId.HasValue)
            {
                BetterCoroutines.Stop(tickRoutineId.Value);
                tickRoutineId = null;
            }
        }

        /// <summary>
        /// Seconds until energy is full counting the energy already due, or 0 when it is full.
        /// </summary>
        public static int GetTimeInSecondsUntilMax()
        {
            var gamestate = GameServerManager.Instance.GetGameStateApi();
            EnergyTuningData tuning = GameServerManager.Tuning.energy;

            int missing = tuning.MaxCount - gamestate.Energy.GetCurrentEnergyCount();
            if (missing <= 0)
            {
                return 0;
            }

            DateTime now = ServerTime.UtcNow;
            DateTime next = gamestate.Energy.GetNextEnergyTime();
            if (now < next)
            {
                return (int)Math.Ceiling((next - now).TotalSeconds) + (missing - 1) * tuning.TimeToNext;
            }

            // Claiming restarts the timer at the claim, so what is still missing after the due
            // energy takes whole intervals from now.
            int due = DueEnergy(now, next, tuning);
            return Math.Max(missing - due, 0) * tuning.TimeToNext;
        }

        private static IEnumerator TickEverySecond()
        {
            while (true)
            {
                yield return BetterCoroutines.WaitForSeconds(1f);
                Tick();
            }
        }

        private static void Tick()
        {
            if (!GameServerManager.IsReady)
            {
                return;
            }

            var gamestate = GameServerManager.Instance.GetGameStateApi();
            EnergyTuningData tuning = GameServerManager.Tuning.energy;

            int count = gamestate.Energy.GetCurrentEnergyCount();
            if (count >= tuning.MaxCount)
            {
                onCountdownFinished?.Invoke(count);
                return;
            }

            // Time stands still while the claim is worked out, so the command checks the delta
            // against the same moment.
            TimeSpan untilNext;
            using (new ServerTime.FreezeGun(ServerTime.UtcNow))
            {
                DateTime now = ServerTime.UtcNow;
                DateTime next = gamestate.Energy.GetNextEnergyTime();
                if (now >= next)
                {
                    gamestate.ExecuteCommand(new CommandApi.SetEnergyCount(DueEnergy(now, next, tuning)));

                    count = gamestate.Energy.GetCurrentEnergyCount();
                    next = gamestate.Energy.GetNextEnergyTime();
                }
                untilNext = next - now;
            }

            if (count >= tuning.MaxCount)
            {
                onCountdownFinished?.Invoke(count);
            }
            else
            {
                onCountdownUpdated?.Invoke(untilNext, count);
            }
        }

        // The server's rule: one energy at the due time and one more per whole interval since.
        private static int DueEnergy(DateTime now, DateTime next, EnergyTuningData tuning)
        {
            TimeSpan sinceLastEnergy = now - next;
            return (int)sinceLastEnergy.TotalSeconds / tuning.TimeToNext + 1;
        }
    }
}
