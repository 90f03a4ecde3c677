/*
 * Tests the server's card, crate, match, clock and tournament work in two ways: straight on a
 * CommandSystem from ServerHelper.NewPlayer with the tuning loaded from the checkout, or on the
 * booted program, where GameServerManager.Instance and GameManager.Instance share one saved game
 * under the test's data directory. Work that depends on time runs inside ServerTime.FreezeGun, and
 * inner guns move the frozen clock forward. The clock and EventManager are static, so each test
 * that changes them puts them back in a finally block or a using scope.
 */
using System;
using System.IO;
using System.Linq;
using GameEvents;
using GameServer;
using dortelor.tech;
using Host;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static ServerHelper;

/// <summary>
/// The server's card, crate, match and tournament jobs: through CommandSystem on a new player, and
/// through the program's own start (BootTests.Boot) where GameManager and TournamentManager join them.
/// </summary>
public class ServerJobsTests : GameRunTests
{
    // A Wednesday, so the Golden tournament (weeks from Monday 2018-11-05) is in mid-week.
    static readonly DateTime T0 = new DateTime(2019, 3, 6, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void TheProgramLoadsCardsAndTheGameManagerSetsADeckWithACardSwappedIn()
    {
        // Boot builds the server and game managers over the test's data directory, and the asserts
        // below go through the same GameStateApi instance that GameManager uses.
        BootTests.Boot(data);
        var server = GameServerManager.Instance;
        var api = server.GetGameStateApi();
        var game = GameManager.Instance;

        // SaveTuning writes data/server/tuning/tuning.json. Reading it back with the program's
        // reader settings and comparing the card order and the Free crate's 4-hour wait checks
        // that lists and TimeSpans survive the save.
        Assert.Equal(40, GameServerManager.Tuning.cards.CardsInOrder.Count);
        server.SaveTuning();
        var saved = JsonConvert.DeserializeObject<TuningData>(File.ReadAllText(Path.Combine(data, "server", "tuning", "tuning.json")), SerializerSettings.ReaderSettings);
        Assert.Equal(GameServerManager.Tuning.cards.CardsInOrder, saved.cards.CardsInOrder);
        Assert.Equal(TimeSpan.FromHours(4), saved.crates.CrateTypes["Free"].WaitTime);

        // A new player's active deck equals the tuning's StarterCards. Its salary cost of 80 is
        // under the cap for player 0.
        game.LoadCardDeck(0);
        Assert.Equal(GameServerManager.Tuning.cards.StarterCards, game.GetPlayerCardDeck(0));
        Assert.Equal(80, api.Cards.GetSalaryCostForActiveDeck());
        Assert.False(api.Cards.IsSalaryCapExceeded(0));

        // The first card from the free crate goes into its own field position, and the card
        // already there comes out. A swap of a card with itself, and a swap that brings in
        // Pitcher3, are both refused with InvalidCommandException.
        api.ExecuteCommand(new CommandApi.AddFreeCrate());
        var crate = api.ExecuteCommand(new CommandApi.OpenFreeCrate());
        string cardIn = crate.cards[0].id;
        var position = api.Cards.GetCardFieldPosition(cardIn);
        string cardOut = api.Cards.GetActiveCardByPosition(position);
        api.ExecuteCommand(new CommandApi.SwapActiveDeckCard(cardIn, cardOut));
        Assert.Throws<InvalidCommandException>(() => api.ExecuteCommand(new CommandApi.SwapActiveDeckCard(cardOut, cardOut)));
        Assert.Throws<InvalidCommandException>(() => api.ExecuteCommand(new CommandApi.SwapActiveDeckCard("Pitcher3", cardIn)));

        // The deck is reloaded so that GameManager sees the swap. The deck index equals the
        // CardFieldPosition value, and the loadout keeps the deck's order here. The card that came
        // out stays owned but sits outside the deck.
        game.LoadCardDeck(0);
        var deck = game.GetPlayerCardDeck(0);
        Assert.Equal(cardIn, deck[(int)position]);
        Assert.Equal(deck, game.GetShuffledPlayerLoadout(0));
        Assert.Contains(cardOut, api.Cards.OwnedCardsNotInDeck());

        // SetPlayerCardDeck writes back to the server: moving cardOut back into its slot changes
        // the server's active card. Putting Pitcher3 at index 0 is refused with the same exception
        // the commands use.
        deck[(int)position] = cardOut;
        game.SetPlayerCardDeck(0, deck);
        Assert.Equal(cardOut, api.Cards.GetActiveCardByPosition(position));
        deck[0] = "Pitcher3";
        Assert.Throws<InvalidCommandException>(() => game.SetPlayerCardDeck(0, deck));

        // Batting order entries are deck indices. Index 9 gives DesignatedHitter0 and index 1
        // gives Catcher0.
        api.ExecuteCommand(new CommandApi.SetBattingOrder(new System.Collections.Generic.List<int> { 9, 1 }));
        Assert.Equal(new[] { "DesignatedHitter0", "Catcher0" }, api.Cards.BattingOrder());
    }

    [Fact]
    public void LevellingACardTakesItsPriceAndDuplicatesAndAddsXpUntilItIsShort()
    {
        // A new player owns Pitcher0 at level 1 with 1 duplicate, which is too few to level it.
        var commands = NewPlayer(out var gs);
        var cards = CardFunctions.Create(gs, ServerHelper.Tuning);
        Assert.Equal(new[] { 1, 1 }, new[] { cards.GetCardLevel("Pitcher0"), cards.GetCardDuplicateCount("Pitcher0") });
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpCard("Pitcher0")));

        // With 1 owned and 4 granted, 3 duplicates remain after the level-up. Regular goes from
        // the starting 500 down to 480, so this level costs 20, and the level-up adds 5 XP. The
        // next level needs 4 duplicates, so 3 are short.
        var granted = new GrantedRewards();
        RewardFunctions.GrantCard(gs.Cards, ServerHelper.Tuning.cards, "Pitcher0", 4, ref granted);
        var result = commands.Execute(new CommandApi.LevelUpCard("Pitcher0"));

        Assert.Equal(2, result.NewCardLevel);
        Assert.Equal(3, cards.GetCardDuplicateCount("Pitcher0"));
        Assert.Equal(480, gs.Currency.balance["Regular"]);
        Assert.Equal(5, gs.Currency.balance["XP"]);
        Assert.Equal(new CardFunctions.CardLevelProgress { duplicates = 3, required = 4 }, cards.GetCardLevelProgress("Pitcher0"));
        Assert.False(cards.CanAffordCardsForUpgrade("Pitcher0"));

        // 20 more duplicates leave only the currency short: 480 − 470 = 10 Regular. The refusal
        // names currency and leaves the level at 2.
        RewardFunctions.GrantCard(gs.Cards, ServerHelper.Tuning.cards, "Pitcher0", 20, ref granted);
        commands.Execute(new CommandApi.Debug_AddCurrency("Regular", -470));
        Assert.False(cards.CanAffordCurrencyForUpgrade("Pitcher0"));
        var shortOfCurrency = Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpCard("Pitcher0")));
        Assert.Contains("currency", shortOfCurrency.Message);
        Assert.Equal(2, cards.GetCardLevel("Pitcher0"));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpCard("Pitcher3")));

        // With 1000 more Regular, two level-ups reach the top level. There the duplicate
        // requirement reads −1 and a further level-up is refused.
        commands.Execute(new CommandApi.Debug_AddCurrency("Regular", 1000));
        commands.Execute(new CommandApi.LevelUpCard("Pitcher0"));
        commands.Execute(new CommandApi.LevelUpCard("Pitcher0"));
        Assert.True(cards.IsCardAtMaxLevel("Pitcher0"));
        Assert.Equal(-1, cards.GetCardLevelUpgradeRequirements("Pitcher0").Duplicates);
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpCard("Pitcher0")));
    }

    [Fact]
    public void FreeCratesComeOnTheirTimerUpToTheQueueAndOpenWithTheirRewards()
    {
        // Every crate time below is measured from the frozen T0. The first free crate can be added
        // at once, and the next one only after the 4-hour wait.
        using (new ServerTime.FreezeGun(T0))
        {
            var commands = NewPlayer(out var gs);
            var crates = CrateFunctions.Create(gs, ServerHelper.Tuning);
            commands.Execute(new CommandApi.AddFreeCrate());
            Assert.Equal(new[] { "FreeCrate" }, gs.Crates.CrateQueues["Free"].crates);
            Assert.False(crates.CanAddCrate("Free", T0));
            Assert.Equal(TimeSpan.FromHours(4).Ticks, crates.GetTimeUntilNextCrate("Free", T0));
            Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.AddFreeCrate()));

            // At T0+9h the wait has passed and a second crate fills the queue to 0 free slots.
            // Even at T0+13h, 4 hours after this add, no crate can be added while the queue is
            // full.
            using (new ServerTime.FreezeGun(T0.AddHours(9)))
            {
                Assert.True(crates.CanAddCrate("Free", T0.AddHours(9)));
                commands.Execute(new CommandApi.AddFreeCrate());
                Assert.Equal(0, crates.GetAvailableCrateSlots("Free"));
                Assert.False(crates.CanAddCrate("Free", T0.AddHours(13)));
                // Total duplicates before opening, so the crate's totalCardCount can be checked
                // against what was actually added.
                int owned = gs.Cards.Owned.Values.Sum(c => c.Duplicates);

                var rewards = commands.Execute(new CommandApi.OpenFreeCrate());

                // The free crate pays 50 Regular (500 → 550) and adds its UpgradeA to the starting
                // 20. It holds exactly two cards of rarity 1 and at least 4 cards in all. Opening
                // sets prevTime to the frozen now, T0+9h, and a free crate can still be opened.
                Assert.Equal("FreeCrate", rewards.rewardId);
                Assert.Equal(50, rewards.currency["Regular"]);
                Assert.Equal(550, gs.Currency.balance["Regular"]);
                Assert.Equal(20 + rewards.currency.get("UpgradeA"), gs.Currency.balance["UpgradeA"]);
                Assert.True(rewards.cards.Count(c => ServerHelper.Tuning.cards.Cards[c.id].Rarity == 1) == 2);
                Assert.True(rewards.totalCardCount >= 4);
                Assert.Equal(owned + rewards.totalCardCount, gs.Cards.Owned.Values.Sum(c => c.Duplicates));
                Assert.Equal(1, gs.Crates.CrateQueues["Free"].openedCrateCount);
                Assert.Equal(T0.AddHours(9), gs.Crates.CrateQueues["Free"].prevTime);
                Assert.True(crates.CanOpenFreeCrate());
            }
        }
    }

    [Fact]
    public void AMissionCrateStaysShutUntilMatchTrophiesReachItsTarget()
    {
        using (new ServerTime.FreezeGun(T0))
        {
            var commands = NewPlayer(out var gs);
            var crates = CrateFunctions.Create(gs, ServerHelper.Tuning);
            // A new player has no active mission crate until a match ends.
            Assert.False(crates.IsDestructionCrateActive());

            using (new ServerTime.FreezeGun(T0.AddSeconds(1)))
            {
                // One ranked 1–0 win starts the mission crate with progress 3. Opening it before
                // its target is reached returns rewards with null currency rather than throwing,
                // and the crate stays queued.
                commands.Execute(new CommandApi.StartMatch("bot", "m1", "Ranked", new CurrencyDict()));
                commands.Execute(new CommandApi.EndMatch(new double[] { 1, 0 }));
                Assert.True(crates.IsDestructionCrateActive());
                Assert.Equal(3, gs.Crates.MissionCrate.Progress);

                var refused = commands.Execute(new CommandApi.OpenDestructionCrate());
                Assert.Null(refused.currency);
                Assert.False(crates.CanOpenDestructionCrate());
                Assert.Equal(1, crates.GetCrateCurrentQueueSize("Destruction"));

                // Match ids must differ, so each one is "m" + i. These 33 wins plus the first make
                // 34 wins at 3 each, which is 102 progress and enough to open the crate.
                for (int i = 2; i < 35; i++)
                {
                    commands.Execute(new CommandApi.StartMatch("bot", "m" + i, "Ranked", new CurrencyDict()));
                    commands.Execute(new CommandApi.EndMatch(new double[] { 1, 0 }));
                }
                Assert.True(crates.CanOpenDestructionCrate());
                var rewards = commands.Execute(new CommandApi.OpenDestructionCrate());

                // Opening pays 100 Regular and a Pitcher1 duplicate. It resets progress to 0 and
                // closes the mission until the next match.
                Assert.Equal(100, rewards.currency["Regular"]);
                Assert.Equal(2, gs.Cards.Owned["Pitcher1"].Duplicates);
                Assert.Equal(0, gs.Crates.MissionCrate.Progress);
                Assert.False(crates.IsDestructionCrateActive());
            }
        }
    }

    [Fact]
    public void AMatchAgainstTheBotOpponentGivesTrophiesAndARecord()
    {
        BootTests.Boot(data);
        var api = GameServerManager.Instance.GetGameStateApi();
        // The player's opponent is the bot, and the bot's opponent is the same player API.
        var bot = api.Opponent;
        Assert.Same(api, bot.Opponent);

        // The bot's state is built from the player's cards and match record. Its name comes from
        // the tuning's DynamicBotNames, and its 10 deck cards sit at field positions equal to
        // their indices, all in division 0. Its trophy count is positive and equal to its maximum.
        bot.ExecuteCommand(new CommandApi.CreateNewBotGameState(api.Cards, 0, api.Match.GetMatchRecord()));
        Assert.Contains(bot.User.GetName(), GameServerManager.Tuning.bots.DynamicBotNames);
        GameManager.Instance.LoadCardDeck(1);
        var botDeck = GameManager.Instance.GetPlayerCardDeck(1);
        Assert.Equal(10, botDeck.Length);
        for (int i = 0; i < botDeck.Length; i++)
        {
            Assert.Equal((CardFieldPosition)i, bot.Cards.GetCardFieldPosition(botDeck[i]));
            Assert.Equal(0, bot.Cards.GetCardDivision(botDeck[i]));
        }
        Assert.False(bot.Cards.IsSalaryCapExceeded(0));
        Assert.True(bot.Trophies.GetTrophyCount() > 0);
        Assert.Equal(bot.Trophies.GetTrophyCount(), bot.Trophies.GetMaxTrophyCount());

        string tournament = api.Tournaments.GetActiveTournament();
        // The results are a 3–1 win, a 0–2 loss and a third match that is still open when the
        // program stops.
        api.ExecuteCommand(new CommandApi.StartMatch(bot.User.GetName(), "m1", "Ranked", new CurrencyDict()));
        var won = api.ExecuteCommand(new CommandApi.EndMatch(new double[] { 3, 1 }));
        api.ExecuteCommand(new CommandApi.StartMatch(bot.User.GetName(), "m2", "Ranked", new CurrencyDict()));
        api.ExecuteCommand(new CommandApi.EndMatch(new double[] { 0, 2 }));
        api.ExecuteCommand(new CommandApi.StartMatch(bot.User.GetName(), "m3", "Ranked", new CurrencyDict()));

        // The match in progress is saved when the game pauses and ends after the next start.
        Player.Stop();
        // After a fresh boot from the saved data, the open match keeps its tournament id and its
        // opponent, so EndMatch can still close it, here as a 1–1 draw.
        BootTests.Boot(data);
        api = GameServerManager.Instance.GetGameStateApi();
        Assert.Equal(tournament, GameServerManager.Instance.GetGameState(0).MatchInput.tournamentId);
        Assert.Equal(bot.User.GetName(), api.Opponent.User.GetName());
        api.ExecuteCommand(new CommandApi.EndMatch(new double[] { 1, 1 }));

        // The win gave 3 trophies, and all three results leave 4. Goals add up to 3+0+1 = 4 scored
        // and 1+2+1 = 4 conceded, and the tournament record shows 50 points.
        Assert.Equal(3, won.currency["Trophy"]);
        Assert.Equal(4, api.Trophies.GetTrophyCount());
        Assert.Equal(4, api.Trophies.GetMaxTrophyCount());
        Assert.Equal("1-1-1", api.Match.GetMatchRecord().ToString());
        var record = GameServerManager.Instance.GetGameState(0).WeeklyTournament.tournaments[tournament].userRecord;
        Assert.Equal(new[] { 1, 1, 1, 4, 4 }, new[] { record.Wins, record.Draws, record.Losses, record.GoalsScored, record.GoalsConceded });
        Assert.Equal(50, record.Points);
        Assert.Equal(MatchResult.Loss, MatchResult.Win.Reverse());
    }

    [Fact]
    public void AWeekOfTournamentIsTheSameForTheSameSeedRanksThePlayerAndPaysOnce()
    {
        DateTime end = T0.AddDays(7);
        CommandSystem a, b;
        GameStateData gsA, gsB;
        string id;
        using (new ServerTime.FreezeGun(T0))
        {
            // Two players start from the same seed, 11. Creating a Golden tournament after the
            // Regular one leaves the active id unchanged, and it ends 7 days after T0.
            a = NewPlayer(out gsA, 11);
            b = NewPlayer(out gsB, 11);
            a.Execute(new CommandApi.CreateWeeklyTournament(TournamentStateData.DailyTrophyType.Regular));
            b.Execute(new CommandApi.CreateWeeklyTournament(TournamentStateData.DailyTrophyType.Regular));
            id = gsA.WeeklyTournament.ActiveTournamentId;
            a.Execute(new CommandApi.CreateWeeklyTournament(TournamentStateData.DailyTrophyType.Golden));
            Assert.Equal(id, gsA.WeeklyTournament.ActiveTournamentId);
            Assert.Equal(end, gsA.WeeklyTournament.GetEndTime());
            for (int i = 0; i < 3; i++)
            {
                a.Execute(new CommandApi.StartMatch("bot", "m" + i, "Ranked", new CurrencyDict()));
                a.Execute(new CommandApi.EndMatch(new double[] { 2, 0 }));
            }
        }

        // The non-user entries match between the two players, so the seed alone decides the bots'
        // names and scores. The board holds 10 entries sorted by score, with player A's three 2–0
        // wins at 75. Bot scores grow with time: the same board at T0+1 day sums lower than at the
        // end.
        var boardA = LeaderboardFunctions.Create(gsA, ServerHelper.Tuning).GetLeaderboard(id, end);
        var boardB = LeaderboardFunctions.Create(gsB, ServerHelper.Tuning).GetLeaderboard(id, end);
        Func<LeaderboardFunctions.LeaderboardData, string[]> bots = board => board.entries.Where(e => e.name != gsA.User.Id).Select(e => e.name + ":" + e.score).ToArray();
        Assert.Equal(bots(boardA), bots(boardB));
        Assert.Equal(10, boardA.entries.Count);
        Assert.Equal(75, boardA.entries[boardA.userIndex].score);
        Assert.Equal(boardA.entries.Select(e => e.score).OrderByDescending(s => s), boardA.entries.Select(e => e.score));
        Assert.True(LeaderboardFunctions.Create(gsA, ServerHelper.Tuning).GetLeaderboard(id, T0.AddDays(1)).entries.Sum(e => e.score) < boardA.entries.Sum(e => e.score));

        // A window of 5 around the user keeps the user's rank. Asking for 12 is cut to the board's
        // 10 entries.
        var near = LeaderboardFunctions.Create(gsA, ServerHelper.Tuning).GetLeaderboardNearUser(id, end, 5);
        Assert.Equal(5, near.entries.Count);
        Assert.Equal(boardA.userRank, near.entries[near.userIndex].rank);
        Assert.Equal(10, LeaderboardFunctions.Create(gsA, ServerHelper.Tuning).GetLeaderboardNearUser(id, end, 12).entries.Count);

        // One second after the end, the last viewed record holds the 3 wins. The claim returns one
        // reward whose rank matches the board and whose crate is the one for that rank. It pays
        // that crate's Regular, and a second claim returns nothing.
        using (new ServerTime.FreezeGun(end.AddSeconds(1)))
        {
            a.Execute(new CommandApi.UpdateLeaderboardLastViewed());
            Assert.Equal(3, TournamentFunctions.Create(gsA, ServerHelper.Tuning).GetLastViewedLeaderboardRecord().Wins);
            int regular = gsA.Currency.balance["Regular"];

            var claimed = a.Execute(new CommandApi.ClaimTournamentReward());

            var reward = Assert.Single(claimed);
            Assert.Equal(boardA.userRank, reward.finalRank);
            string crate = TournamentFunctions.Create(gsA, ServerHelper.Tuning).GetRewardForRank("Regular", reward.finalRank).crateId;
            Assert.Equal(crate, reward.rewards.rewardId);
            Assert.Equal(regular + ServerHelper.Tuning.crates.Crates[crate].Rewards.Currency["Regular"], gsA.Currency.balance["Regular"]);
            Assert.Empty(a.Execute(new CommandApi.ClaimTournamentReward()));
        }
    }

    [Fact]
    public void ThePollStartsANewTournamentWhenTheActiveOneIsCompleteAndTellsOfTheOldOne()
    {
        int completed = 0;
        // The listener counts TournamentCompletedEvent. It is removed in the finally block so it
        // does not keep counting in later tests.
        EventManager.EventDelegate<TournamentCompletedEvent> onCompleted = (e, t) => completed++;
        EventManager.AddListener(onCompleted);
        try
        {
            // On Wednesday 2026-12-09 the active tournament is Golden and started on Monday
            // 2026-12-07.
            using (new ServerTime.FreezeGun(new DateTime(2026, 12, 9, 12, 0, 0, DateTimeKind.Utc)))
            {
                BootTests.Boot(data);
                var api = GameServerManager.Instance.GetGameStateApi();
                string first = api.Tournaments.GetActiveTournament();
                Assert.Equal("Golden", api.Tournaments.GetTournamentTuningId(first));
                Assert.Equal(new DateTime(2026, 12, 7), api.Tournaments.GetStartTime());
                DateTime end = api.Tournaments.GetEndTime();

                // Running 70 frames five seconds past the end moves the program to a new
                // tournament. The new one starts at the old end, and the completion is reported.
                using (new ServerTime.FreezeGun(end.AddSeconds(5)))
                {
                    for (int i = 0; i < 70; i++)
                    {
                        Player.Frame();
                    }
                    Assert.NotEqual(first, api.Tournaments.GetActiveTournament());
                    Assert.Equal(end, api.Tournaments.GetStartTime());
                    Assert.True(completed > 0);

                    // After the one reward is claimed, another 70 frames report no further
                    // completion.
                    Assert.Single(api.ExecuteCommand(new CommandApi.ClaimTournamentReward()));
                    int told = completed;
                    for (int i = 0; i < 70; i++)
                    {
                        Player.Frame();
                    }
                    Assert.Equal(told, completed);
                }
            }
        }
        finally
        {
            EventManager.RemoveListener(onCompleted);
        }
    }

    [Fact]
    public void TheServerClockIsFrozenOrOffsetAndRejectsClientTimesOutsideTheTolerance()
    {
        // The frozen time wins over the one-hour local offset, so UtcNow stays T0. The offset is
        // undone in the finally block because it is static.
        using (new ServerTime.FreezeGun(T0))
        {
            ServerTime.OffsetLocalTime(3600);
            try
            {
                Assert.Equal(T0, ServerTime.UtcNow);
                // With a tolerance of 5: +4 s passes and +6 s fails. A time an hour behind passes
                // when the last argument is false but fails when it is true.
                ServerTime.ValidateClientTime(T0.AddSeconds(4), 5, false);
                ServerTime.ValidateClientTime(T0.AddHours(-1), 5, false);
                Assert.Throws<ServerTimeValidationException>(() => ServerTime.ValidateClientTime(T0.AddSeconds(6), 5, false));
                Assert.Throws<ServerTimeValidationException>(() => ServerTime.ValidateClientTime(T0.AddHours(-1), 5, true));
            }
            finally
            {
                ServerTime.OffsetLocalTime(-3600);
            }
        }
        // A server time one day ahead of the real clock moves UtcNow by about 24 hours. Resetting
        // clientTimeOffsetTicks stops that shift from reaching later tests.
        ServerTime.UpdateServerTime(ServerTime.ToUnixTime(DateTime.UtcNow.AddDays(1)));
        try
        {
            Assert.InRange((ServerTime.UtcNow - DateTime.UtcNow).TotalHours, 23.9, 24.1);
        }
        finally
        {
            ServerTime.clientTimeOffsetTicks = 0;
        }
    }
}
