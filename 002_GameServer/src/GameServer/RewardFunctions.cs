/*
 * Grants crate and reward contents into a player's state and records what was given.
 * GrantOpenCrate looks up a crate's rewards and passes them to GrantReward, which fans out to
 * currency, random-currency, random-card and fixed-card grants. Each of these grants changes the
 * player's state and adds an entry to the shared GrantedRewards passed by reference. Random card
 * rewards first build a bank of eligible cards for a division, then pick distinct cards by rarity
 * and split a total card amount among them before granting. Doctor grants also fill an empty color
 * slot in the active deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer.Util;
using dortelor.tech;
using Match3;
using RandomExtensions;

namespace GameServer
{
    /// <summary>
    /// Accumulates a summary of one grant run; the totals add up every count passed in, and a
    /// repeated id makes a separate entry rather than being merged.
    /// </summary>
    public class GrantedRewards
    {
        public List<Doctor> doctors = new List<Doctor>();
        public class Doctor
        {
            public string doctorId;
            public bool isNew;
            public int count;
        }

        public List<Card> cards = new List<Card>();
        public class Card
        {
            public string id;
            public bool isNew;
            public int count;
        }

        public bool unlockedNextLevel = false;
        public int totalDoctorCount = 0;
        public string rewardId = "unknown";

        /// <summary>
        /// Stays null until SetCurrency or AddCurrency sets it, so readers must allow for no
        /// currency having been granted.
        /// </summary>
        public CurrencyDict currency
        {
            get; private set;
        }

        public int totalCardCount = 0;

        /// <summary>
        /// Replaces any currency gathered so far, and can set it back to null.
        /// </summary>
        public void SetCurrency(CurrencyDict cd)
        {
            currency = cd;
        }

        public void AddCurrency(CurrencyDict cd)
        {
            if (currency == null)
            {
                // Created lazily so the first AddCurrency starts from an empty dict instead of
                // failing on null.
                currency = new CurrencyDict();
            }
            currency.AddCurrency(cd);
        }

        public void AddDoctor(string doctorId, bool isNew, int count)
        {
            doctors.Add(
                new Doctor
                {
                    doctorId = doctorId,
                    isNew = isNew,
                    count = count
                }
            );
            totalDoctorCount += count;
        }

        public void AddCard(string cardId, bool isNew, int count)
        {
            cards.Add(
                new Card
                {
                    id = cardId,
                    isNew = isNew,
                    count = count
                }
            );
            totalCardCount += count;
        }
    }

    public static class RewardFunctions
    {
        /// <summary>
        /// Keeps the order of CardsInOrder and takes each card that is at or below the division
        /// index, enabled and not blacklisted; a card in division 2 is included for index 2 or 3
        /// but not for 1.
        /// </summary>
        public static List<string> BuildCardListForDivision(CardsTuningData cardsTuning, List<string> blacklist, int divisionIndex)
        {
            List<string> bank = new List<string>();
            for (int i = 0; i < cardsTuning.CardsInOrder.Count; ++i)
            {
                string cardId = cardsTuning.CardsInOrder[i];
                if (cardsTuning.Cards[cardId].Division <= divisionIndex &&
                    cardsTuning.Cards[cardId].Enabled &&
                    !blacklist.Contains(cardId))
                {
                    bank.Add(cardId);
                }
            }

            return bank;
        }

        public static string GetRandomCard(CardsTuningData cardsTuning, int rarity, List<string> cards, ICollection<string> excludeCards, hhRandom r)
        {
            // Candidates are cards in the given list that are not excluded, exist in tuning and
            // have exactly the requested rarity; the pick uses index r.Next(candidate count), and
            // an empty candidate list throws InvalidCommandException.
            var from = new List<string>();
            for (int i = 0; i < cards.Count; ++i)
            {
                string cardId = cards[i];
                if (excludeCards.Contains(cardId)) { continue; }
                if (!cardsTuning.Cards.ContainsKey(cardId)) { continue; }
                if (cardsTuning.Cards[cardId].Rarity != rarity) { continue; }

                from.Add(cardId);
            }

            string result = "";
            if (from.Count > 0)
            {
                var idx = r.Next(from.Count);
                result = from[idx];
            }
            else
            {
                throw new InvalidCommandException($"Could not find card of rarity {rarity}");
            }
            return result;
        }

        public static string GetWeightedRandomCard(CardsStateData cardsState, CardsTuningData cardsTuning, CrateTuningData cratesTuning, int rarity, List<string> cards, ICollection<string> excludeCards, hhRandom r)
        {
            // Delegates straight to GetRandomCard with the same rarity, card list, exclusions and
            // r.
            return GetRandomCard(cardsTuning, rarity, cards, excludeCards, r);
        }

        internal static void GrantReward(
            GameStateData gs, CommandContext context,
            CrateTuningData.CrateRewards reward,
            ref GrantedRewards grantedRewards)
        {
            // Sections apply in this order: fixed currency, random currency, random cards, fixed
            // cards. A null section is skipped, and every section writes into the same
            // grantedRewards.
            if (reward.Currency != null)
            {
                GrantCurrencies(context, CurrencyFunctions.Create(gs, context.tuning), reward.Currency, ref grantedRewards);
            }

            if (reward.CurrencyRandom != null)
            {
                GrantCurrencyRandom(context, CurrencyFunctions.Create(gs, context.tuning), reward.CurrencyRandom, ref grantedRewards);
            }

            if (reward.CardsRandom != null)
            {
                GrantCardsRandom(context, gs.Cards, reward.CardsRandom, ref grantedRewards);
            }

            if (reward.Cards != null)
            {
                GrantCards(gs.Cards, context.tuning.cards, reward.Cards, ref grantedRewards);
            }
        }

        /// <summary>
        /// Each Guaranteed or Optional row is read as rarity, total card amount, minimum and
        /// maximum number of distinct cards, and per-card base amount. The method returns false
        /// only when cards is null; otherwise it grants everything and returns true.
        /// </summary>
        internal static bool GrantCardsRandom(CommandContext context, CardsStateData cardsState, CrateTuningData.RandomCards cards, ref GrantedRewards grantedRewards)
        {
            if (cards == null)
            {
                return false;
            }

            var division = cards.Division;
            // The bank holds every enabled card up to the position of the reward's division in the
            // rank tuning's active divisions.
            var cardBank = BuildCardListForDivision(context.tuning.cards, new List<string>(), context.tuning.rank.ActiveDivisions.IndexOf(division));

            // Maps each chosen card to its amount; its keys are passed as the exclusion set, so no
            // card is picked twice in one call.
            var cardsToSell = new hhDictionary<string, int>();
            var sellBalance = 0;

            var guaranteedReward = 0;
            if (cards.Guaranteed != null) { guaranteedReward = cards.Guaranteed.RarityCount.Count; }

            var upgradeLevelMax = context.tuning.cards.UpgradeRequirements.Count;
            var extraCards = new List<int>
            {
                0, 0, 0, 0
            };

            var optionalRarity = -1;
            if (cards.Optional != null)
            {
                // r.DiscretePDF over Optional.Probabilities supplies one row index; a row with no
                // entries adds no optional cards.
                optionalRarity = context.r.DiscretePDF(cards.Optional.Probabilities, 1)[0];
                if (cards.Optional.RarityCount[optionalRarity].Count > 0)
                {
                    var optionalCardRarity = cards.Optional.RarityCount[optionalRarity][0];
                    var isOptionalCardRarityAlsoGuaranteedRarity = false;
                    // If a guaranteed row already uses the optional rarity, the optional row is
                    // not granted here but merged into that guaranteed row below.
                    for (int j = 0; j < guaranteedReward && !isOptionalCardRarityAlsoGuaranteedRarity; j++)
                    {
                        if (optionalCardRarity == cards.Guaranteed.RarityCount[j][0])
                        {
                            isOptionalCardRarityAlsoGuaranteedRarity = true;
                        }
                    }

                    if (!isOptionalCardRarityAlsoGuaranteedRarity)
                    {
                        var amountOfCardsOptional = cards.Optional.RarityCount[optionalRarity][1];
                        var optionalMin = cards.Optional.RarityCount[optionalRarity][2];
                        var optionalMax = cards.Optional.RarityCount[optionalRarity][3];
                        var optionalLev = cards.Optional.RarityCount[optionalRarity][4];
                        // With equal minimum and maximum the count is fixed; otherwise it is
                        // r.Next(max - min) plus min, so a minimum of 2 and a maximum of 4 gives
                        // r.Next(2) + 2.
                        var optionalCardsToGrant = optionalMin == optionalMax ? optionalMin : context.r.Next(optionalMax - optionalMin) + optionalMin;

                        // Every card first gets the base amount, leaving this remainder to spread;
                        // the last card takes whatever is left, so the amounts sum to the row
                        // total.
                        var sellAmount = amountOfCardsOptional - optionalCardsToGrant * optionalLev;
                        for (int k = 0; k < optionalCardsToGrant; ++k)
                        {
                            var cardId = GetWeightedRandomCard(cardsState, context.tuning.cards, context.tuning.crates, optionalCardRarity, cardBank, cardsToSell.Keys, context.r);
                            if (cardId == "")
                            {
                                throw new InvalidCommandException($">>> Cannot find an optional card");
                            }

                            int sellThisAmount = 0;
                            if (k == optionalCardsToGrant - 1)
                            {
                                sellThisAmount = sellAmount;
                                sellAmount = 0;
                            }
                            else
                            {
                                // Example: a total of 10, 3 cards and a base of 2 leave 4; shares
                                // of 1 and 2 give the first two cards 3 and 4, and the last card
                                // takes the remaining 1 plus 2, which is 3, for 10 in all.
                                sellThisAmount = context.r.Next(sellAmount);
                                sellAmount -= sellThisAmount;
                            }
                            sellThisAmount += optionalLev;
                            sellBalance += sellThisAmount;
                            cardsToSell[cardId] = sellThisAmount;
                        }
                    }
                }
            }

            if (cards.Guaranteed != null)
            {
                var sellAmount = 0;
                for (int j = 0; j < guaranteedReward; j++)
                {
                    var guaranteedCardRarity = cards.Guaranteed.RarityCount[j][0];
                    var amountOfCardOptional = cards.Guaranteed.RarityCount[j][1];
                    var guaranteedMin = cards.Guaranteed.RarityCount[j][2];
                    var guaranteedMax = cards.Guaranteed.RarityCount[j][3];
                    var guaranteedLev = cards.Guaranteed.RarityCount[j][4];

                    amountOfCardOptional += extraCards[guaranteedCardRarity];
                    // Merging adds the optional row's amount, minimum and maximum to this row,
                    // while the per-card base stays the guaranteed row's own.
                    if (optionalRarity != -1 &&
                        cards.Optional.RarityCount[optionalRarity].Count > 0 &&
                        guaranteedCardRarity == cards.Optional.RarityCount[optionalRarity][0])
                    {
                        amountOfCardOptional += cards.Optional.RarityCount[optionalRarity][1];
                        guaranteedMin += cards.Optional.RarityCount[optionalRarity][2];
                        guaranteedMax += cards.Optional.RarityCount[optionalRarity][3];
                    }
                    var guaranteedCardsToGrant = guaranteedMin == guaranteedMax ? guaranteedMin : context.r.Next(guaranteedMax - guaranteedMin) + guaranteedMin;

                    // Uses the same split as the optional cards: a base amount per card, random
                    // shares of the remainder, and the rest to the last card.
                    var needsToSell = amountOfCardOptional - guaranteedCardsToGrant * guaranteedLev;
                    for (int l = 0; l < guaranteedCardsToGrant; ++l)
                    {
                        var cardId = GetWeightedRandomCard(cardsState, context.tuning.cards, context.tuning.crates, guaranteedCardRarity, cardBank, cardsToSell.Keys, context.r);
                        if (cardId == "")
                        {
                            throw new InvalidCommandException($"Cannot find a guaranteed card");
                        }

                        int collectThisAmount = 0;
                        if (l == guaranteedCardsToGrant - 1)
                        {
                            collectThisAmount = needsToSell;
                            needsToSell = 0;
                        }
                        else
                        {
                            collectThisAmount = context.r.Next(needsToSell);
                            needsToSell -= collectThisAmount;
                        }
                        collectThisAmount += guaranteedLev;
                        sellAmount += collectThisAmount;
                        cardsToSell[cardId] = collectThisAmount;
                    }
                }
            }

            // Cards are written to state only here, after every pick is done, through GrantCard,
            // which also records them in grantedRewards.
            foreach (var kvp in cardsToSell)
            {
                var grantedCardId = kvp.Key;
                GrantCard(cardsState, context.tuning.cards, grantedCardId, kvp.Value, ref grantedRewards);
            }
            return true;
        }

        internal static void GrantOpenCrates(GameStateData gs, CommandContext context, List<string> crates, ref GrantedRewards grantedRewards)
        {
            foreach (var crate in crates)
            {
                GrantOpenCrate(gs, context, crate, ref grantedRewards);
            }
        }

        internal static void GrantOpenCrate(GameStateData gs, CommandContext context, string crateKey, ref GrantedRewards grantedRewards)
        {
            // Each opened crate overwrites rewardId, so after GrantOpenCrates it names the last
            // crate in the list.
            grantedRewards.rewardId = crateKey;
            var reward = context.tuning.crates.Crates[crateKey].Rewards;
            GrantReward(gs, context, reward, ref grantedRewards);
        }

        internal static bool GrantCurrencyRandom(
            CommandContext context, CurrencyFunctions currencyFn,
            Dictionary<string, CrateTuningData.RandomCurrency> currencies,
            ref GrantedRewards grantedRewards)
        {
            foreach (var kvp in currencies)
            {
                var randomCurrency = kvp.Value;
                // Each currency is checked on its own by comparing r.NextFloat() against
                // Probability; with a probability of 0.25 it is granted when the value is at most
                // 0.25, and the amount comes from r.Next over the two range ends.
                float roll = context.r.NextFloat();
                if (roll <= randomCurrency.Probability)
                {
                    var amt = context.r.Next(randomCurrency.Range[0], randomCurrency.Range[1]);
                    // The grant runs inside Debug.Assert, GameServer.Util's plain (not [Conditional])
                    // method, so it happens in every build; a failed grant throws.
                    Debug.Assert(GrantCurrency(context, currencyFn, kvp.Key, amt, ref grantedRewards), "Could not add currency");
                }
            }
            return true;
        }

        internal static bool GrantCurrencies(CommandContext context, CurrencyFunctions currencyApi, CurrencyDict currencies, ref GrantedRewards grantedRewards)
        {
            // Grants each entry of the dict in turn through GrantCurrency; no amount is filtered
            // out here.
            foreach (var kvp in currencies)
            {
                Debug.Assert(GrantCurrency(context, currencyApi, kvp.Key, kvp.Value, ref grantedRewards), "Could not add currency");
            }

            return true;
        }

        internal static bool GrantCurrency(CommandContext context, CurrencyFunctions currencyFn, string currencyName, int count, ref GrantedRewards grantedRewards)
        {
            // The balance and the summary change together, so the summary matches what was added;
            // the method returns true in every case.
            currencyFn.AddToBalance(context, currencyName, count);
            grantedRewards.AddCurrency(new CurrencyDict(currencyName, count));
            return true;
        }

        internal static void GrantDoctors(DoctorsStateData doctorsState, DoctorsTuningData doctorsTuning, List<Tuple<string, int>> doctors, ref GrantedRewards grantedRewards)
        {
            // A null list grants nothing; each tuple is a doctor id and a count.
            if (doctors == null) { return; }

            foreach (var dTuple in doctors)
            {
                GrantDoctor(doctorsState, doctorsTuning, dTuple.Item1, dTuple.Item2, ref grantedRewards);
            }
        }

        public static void GrantDoctor(DoctorsStateData doctorsState, DoctorsTuningData doctorsTuning, string doctorId, int count, ref GrantedRewards grantedRewards)
        {
            // An id missing from doctor tuning throws before any state changes.
            if (!doctorsTuning.Doctors.ContainsKey(doctorId))
            {
                throw new InvalidCommandException($"Card '{doctorId}' doesn't exist in tuning.");
            }

            // Add to user state
            if (doctorsState.Owned == null) { doctorsState.Owned = new hhDictionary<string, DoctorsStateData.Doctor>(); }
            var doctors = doctorsState.Owned;
            var isNew = false;
            // The first grant of a doctor creates its entry with its color from tuning and queues
            // it in NewDoctors, which must already exist; later grants only add duplicates.
            var doctor = doctors.get(doctorId);
            if (doctor == null)
            {
                doctor = doctors[doctorId] = new DoctorsStateData.Doctor();
                doctor.DoctorId = doctorId;
                doctor.Color = doctorsTuning.Doctors[doctorId].Color;
                isNew = true;

                // track new doctor
                doctorsState.NewDoctors.Add(doctorId);
            }

            grantedRewards.AddDoctor(doctorId, isNew, count);

            // Duplicates holds the total granted, so a first grant of 1 leaves it at 1.
            doctor.Duplicates += count;

            // Default case, this doctor color isn't represented.
            if (!doctorsState.Decks[doctorsState.ActiveDeck].ContainsKey(doctor.Color))
            {
                // A doctor already in that color slot is kept; the granted one fills the slot only
                // when it is empty, and ActiveDeck must index an existing deck.
                doctorsState.Decks[doctorsState.ActiveDeck].Add(doctor.Color, doctorId);
            }
        }

        internal static void GrantCards(CardsStateData cardsState, CardsTuningData cardsTuning, List<Tuple<string, int>> cards, ref GrantedRewards grantedRewards)
        {
            // Each tuple is a card id and a count, granted in list order.
            foreach (var cTuple in cards)
            {
                GrantCard(cardsState, cardsTuning, cTuple.Item1, cTuple.Item2, ref grantedRewards);
            }
        }

        public static void GrantCard(CardsStateData cardsState, CardsTuningData cardsTuning, string cardId, int count, ref GrantedRewards grantedRewards)
        {
            // Tuning is checked first, so an unknown id throws without touching state.
            if (!cardsTuning.Cards.ContainsKey(cardId))
            {
                throw new InvalidCommandException($"Card '{cardId}' doesn't exist in tuning.");
            }

            // Add to user state
            if (cardsState.Owned == null) { cardsState.Owned = new hhDictionary<string, CardsStateData.Card>(); }
            var cards = cardsState.Owned;
            var isNew = false;
            // A first grant creates the entry at level 1 and marks it new in the summary; every
            // grant adds its count to Duplicates, so granting 3 and then 2 leaves 5.
            var card = cards.get(cardId);
            if (card == null)
            {
                card = cards[cardId] = new CardsStateData.Card();
                card.CardId = cardId;
                isNew = true;
            }

            grantedRewards.AddCard(cardId, isNew, count);

            card.Duplicates += count;
        }
    }
}
