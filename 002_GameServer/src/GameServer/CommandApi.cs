/*
 * Holds the server-side game commands. Each nested class takes its inputs in its constructor and
 * changes a GameStateData in Execute, using tuning from CommandContext and helper objects built
 * per call, such as CardFunctions, CurrencyFunctions and CrateFunctions. Rule checks throw
 * InvalidCommandException and usually run before any state is written. Some commands must run in
 * order: StartMatch before EndMatch, and StartPuzzle, then EndPuzzle, then the reward and loot
 * commands, ending with ClaimLootRewards. Some commands run others directly: CreateNewBotGameState
 * reuses CreateNewGameState.Create and SetDeckContents, and EndMatch may run AddDestructionCrate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RandomExtensions;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Match3;
using dortelor.tech;
using System.Xml.Schema;
using System.ComponentModel.Design;

namespace GameServer
{
	/// <summary>
	/// Only a container: every command is a nested class, and its constructor arguments are the
	/// command's whole input.
	/// </summary>
	public class CommandApi
	{

        // cards
        public class SetDeckContents : Command
        {
            /// <summary>
            /// Kept as the caller's list. Execute copies it when writing the deck, so later changes
            /// to the caller's list do not reach the game state.
            /// </summary>
            private List<string> cardIds;

            public SetDeckContents(List<string> cardIds)
            {
                this.cardIds = cardIds;
            }

            /// <summary>
            /// Checks every id against the owned cards before writing, so a single unowned id
            /// throws and leaves the deck as it was. Duplicate ids pass the check and are stored as
            /// given, and the deck length is taken from the list.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                hhDictionary<string, CardsStateData.Card> owned = gs.Cards.Owned;
                foreach (string cardId in this.cardIds)
                {
                    if (!owned.ContainsKey(cardId))
                    {
                        throw new InvalidCommandException("Card not owned.");
                    }
                }

                // Replaces the whole list stored for the active deck index rather than editing it
                // in place.
                gs.Cards.Decks[gs.Cards.ActiveDeck] = new List<string>(cardIds);
                return;
            }

        }

        public class SetBattingOrder : Command
        {
            /// <summary>
            /// Copied from the caller's list in the constructor.
            /// </summary>
            private List<int> order;

            public SetBattingOrder(List<int> order)
            {
                this.order = new List<int>(order);
            }

            /// <summary>
            /// Assigns the command's own list, so the game state and this command hold the same
            /// list instance after the call.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                gs.Cards.BattingOrder = order;
                return;
            }
        }

        public class SwapActiveDeckCard : Command
        {
            private string cardIdIn;
            private string cardIdOut;

            public SwapActiveDeckCard(string cardIdIn, string cardIdOut)
            {
                this.cardIdIn = cardIdIn;
                this.cardIdOut = cardIdOut;
            }

            /// <summary>
            /// The checks run in a fixed order: the incoming card must be owned, the outgoing card
            /// must be in the active deck, and the incoming card must not already be in it. The
            /// deck is edited only after all three pass, so a failed swap changes nothing.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {

                if (!gs.Cards.Owned.ContainsKey(this.cardIdIn))
                {
                    throw new InvalidCommandException("cardIdIn not owned.");
                }
                List<string> activeDeck = gs.Cards.Decks[gs.Cards.ActiveDeck];
                if (!activeDeck.Contains(this.cardIdOut))
                {
                    throw new InvalidCommandException("cardIdOut not in Active Deck.");
                }
                if (activeDeck.Contains(this.cardIdIn))
                {
                    throw new InvalidCommandException("cardIdIn already in Active Deck.");
                }
                // Keeps the slot position. For example, deck [A, B, C] with in D and out B becomes
                // [A, D, C].
                int indexToReplace = activeDeck.IndexOf(this.cardIdOut);
                activeDeck[indexToReplace] = this.cardIdIn;

                return;
            }
        }
        public class LevelUpCard : ResultCommand<CommandApi.LevelUpCard.Result>
        {
            /// <summary>
            /// Reports the upgrade to the caller. Except for the new level, every field is copied
            /// from the tuning requirements that were charged.
            /// </summary>
            public struct Result
            {
                public int NewCardLevel;
                public int Duplicates;
                public CurrencyDict Price;
                public int XP;

                public Result(CardsTuningData.LevelUpgradeRequirements requirements, int newCardLevel)
                {
                    this.NewCardLevel = newCardLevel;
                    this.Duplicates = requirements.Duplicates;
                    this.Price = requirements.Price;
                    this.XP = requirements.XP;
                }
            }
            private string cardId;

            public LevelUpCard(string cardId)
            {
                this.cardId = cardId;
            }

            /// <summary>
            /// Looks up the card, then asks CardFunctions whether both the currency cost and the
            /// duplicate cost can be met, and throws on the first that cannot. Only then does it
            /// read the requirements, raise the level and charge the cost. The same requirements
            /// object supplies the duplicates removed, the price subtracted, the XP granted and the
            /// returned Result.
            /// </summary>
            internal override CommandApi.LevelUpCard.Result Execute(GameStateData gs, CommandContext context)
            {
                CardFunctions cardFunctions = CardFunctions.Create(gs, context.tuning);
                CardsStateData.Card card;
                if (!gs.Cards.Owned.TryGetValue(cardId, out card))
                {
                    throw new InvalidCommandException(String.Format("Could not find card '{0}'.", cardId));
                }
                bool currencyRequirementsSatisfied, dupeRequirementsSatisfied;
                cardFunctions.CanAffordUpgrade(cardId, out currencyRequirementsSatisfied, out dupeRequirementsSatisfied);

                if (!currencyRequirementsSatisfied)
                {
                    throw new InvalidCommandException(String.Format("Not enough currency '{0}'.", cardId));
                }
                if (!dupeRequirementsSatisfied)
                {
                    throw new InvalidCommandException(String.Format("Not enough duplicates '{0}'.", cardId));
                }

                CardsTuningData.CardDef cardData = context.tuning.cards.Cards[cardId];

                CardsTuningData.LevelUpgradeRequirements requirements = cardFunctions.GetCardLevelUpgradeRequirements(cardId);

                // Requirements are read before the level goes up, so the Result reports the costs
                // that were charged for this step together with the new level.
                card.Level++;
                card.Duplicates -= requirements.Duplicates;

                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);
                // The price is taken from the balance first. XP is then added as its own currency
                // through the same balance helper.
                currencyFunctions.SubtractFromBalance(context, requirements.Price);
                currencyFunctions.AddToBalance(context, "XP", requirements.XP);

                return new CommandApi.LevelUpCard.Result(requirements, card.Level);
            }
        }

        // crates
        public class AddFreeCrate : Command
        {
            public AddFreeCrate()
            {

            }

            /// <summary>
            /// The crate key combines the fixed tuning id with the player's current world index, so
            /// a free crate belongs to the world the player is in.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateFunctions crateFunctions = CrateFunctions.Create(gs, context.tuning);
                string crateTuningId = "Free";
                string crateId = crateFunctions.GetCrateKey(crateTuningId, TrophyFunctions.Create(gs, context.tuning).GetCurrentWorldIndex());

                crateFunctions.AddCrates(context, commandTime, crateTuningId, crateId);
            }
        }

        public class OpenFreeCrate : ResultCommand<GrantedRewards>
        {
            /// Command <summary>
            /// Open Free Crate
            /// </summary>
            public OpenFreeCrate()
            {

            }

            /// <summary>
            /// OpenCrateHelper fills the rewards object through ref. The caller gets back only what
            /// that helper recorded.
            /// </summary>
            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards rewards = new GrantedRewards();

                CrateFunctions.Create(gs, context.tuning).OpenCrateHelper(context, commandTime, "Free", ref rewards);

                return rewards;
            }
        }

        public class AddDestructionCrate : Command
        {
            /// Command <summary>
            /// Create a Destruction Crate
            /// </summary>
            public AddDestructionCrate()
            {

            }

            /// <summary>
            /// Same key scheme as AddFreeCrate, using the "Destruction" tuning entry. EndMatch
            /// calls this whenever CanAddCrate allows it.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CrateFunctions crateFunctions = CrateFunctions.Create(gs, context.tuning);
                string crateTuningId = "Destruction";
                string crateId = crateFunctions.GetCrateKey(crateTuningId, TrophyFunctions.Create(gs, context.tuning).GetCurrentWorldIndex());

                CrateFunctions.Create(gs, context.tuning).AddCrates(context, commandTime, crateTuningId, crateId);
            }
        }

        public class OpenDestructionCrate : ResultCommand<GrantedRewards>
        {
            /// Command <summary>
            /// Open a destruction crate if it's ready
            /// </summary>
            public OpenDestructionCrate()
            {

            }

            /// <summary>
            /// Opens only when a mission crate exists and its Progress has reached Target.
            /// Otherwise it returns empty rewards and does not throw.
            /// </summary>
            internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards rewards = new GrantedRewards();

                string tuningKey = "Destruction";

                CrateStateData.MissionCrateState missionCrate = gs.Crates.MissionCrate;
                if (missionCrate != null && missionCrate.Progress >= missionCrate.Target)
                {
                    CrateFunctions.Create(gs, context.tuning).OpenCrateHelper(context, commandTime, tuningKey, ref rewards);

                    // Replaces the opened mission crate with a fresh state, so progress that
                    // EndMatch adds starts counting again.
                    gs.Crates.MissionCrate = new CrateStateData.MissionCrateState();

                }
                return rewards;
            }
        }


        // cheats

        public class Debug_CompleteTutorial : Command
        {

            public Debug_CompleteTutorial()
            {
                return;
            }

            /// <summary>
            /// Sets the completion flag only. Tutorial.Step is left where it is.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                gs.Tutorial.isComplete = true;
                return;
            }
        }

        public class Debug_UnlockAllLevels : Command
        {

            public Debug_UnlockAllLevels()
            {
                return;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Jumps straight to the highest level in tuning, whatever the current value.
                gs.Puzzle.unlockedLevel = context.tuning.puzzles.MaxLevel;
                return;
            }
        }

        public class Debug_GrantAllDoctors : Command
        {
            public Debug_GrantAllDoctors()
            {

            }

            /// <summary>
            /// Builds one drop of quantity 1 for each supported doctor and grants them through the
            /// normal reward path. The rewards record it fills is not returned.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                GrantedRewards rewards = new GrantedRewards();
                List<Tuple<string, int>> doctorDrops = new List<Tuple<string, int>>();
                foreach (string doctorId in context.tuning.doctors.SupportedDoctors)
                {
                    doctorDrops.Add(Tuple.Create(doctorId, 1));
                }
                RewardFunctions.GrantDoctors(gs.Doctors, context.tuning.doctors, doctorDrops, ref rewards);

                return;
            }

        }

        public class Debug_LevelChangeDoctor : Command
        {
            private string DoctorId;
            private int amount;
            public Debug_LevelChangeDoctor(string DoctorId, int amount)
            {
                this.DoctorId = DoctorId;
                this.amount = amount;
            }

            /// <summary>
            /// Throws if the doctor is not owned. Otherwise it adds amount to the level as given,
            /// with no clamp, so a negative amount lowers the level.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                DoctorFunctions DoctorFunctions = DoctorFunctions.Create(gs, context.tuning);
                DoctorsStateData.Doctor Doctor;
                if (!gs.Doctors.Owned.TryGetValue(DoctorId, out Doctor))
                {
                    throw new InvalidCommandException(String.Format("Could not find Doctor '{0}'.", DoctorId));
                }

                Doctor.DoctorLevel += amount;
            }
        }

        public class Debug_AddCurrency : Command
        {
            string currency;
            int amount;

            public Debug_AddCurrency(string currency, int amount)
            {
                this.currency = currency;
                this.amount = amount;
            }

            /// <summary>
            /// Forwards to the balance helper with the currency name and amount exactly as given.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);
                currencyFunctions.AddToBalance(context, currency, amount);
            }
        }

        public class Debug_SkipLevels : Command
        {
            int amount;

            public Debug_SkipLevels(int amount)
            {
                this.amount = amount;
            }

            /// <summary>
            /// Only an upper bound applies. For example, unlockedLevel 5, amount 10 and MaxLevel 12
            /// give min(15, 12) = 12.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                gs.Puzzle.unlockedLevel += amount;
                gs.Puzzle.unlockedLevel = Math.Min(gs.Puzzle.unlockedLevel, context.tuning.puzzles.MaxLevel);
            }
        }

        /// <summary>
        /// Doctors
        /// </summary>
        /// 
        public class EquipDoctor : Command
        {
            private string doctorID;

            public EquipDoctor(string doctorID)
            {
                this.doctorID = doctorID;
            }

            /// <summary>
            /// The active doctor deck holds at most one doctor per CandyColor, keyed by the color
            /// from the doctor's tuning. Equipping a doctor of a color that is already filled
            /// replaces that entry, and an empty color gets a new entry.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                if (!gs.Doctors.Owned.ContainsKey(this.doctorID))
                {
                    throw new InvalidCommandException("DoctorId not owned.");
                }
                hhDictionary<CandyColor, string> activeDeck = gs.Doctors.Decks[gs.Doctors.ActiveDeck];

                CandyColor typeOfDoctor = context.tuning.doctors.Doctors[doctorID].Color;
                if (activeDeck.ContainsKey(typeOfDoctor))
                {
                    activeDeck[typeOfDoctor] = doctorID;
                }
                else
                {
                    activeDeck.Add(typeOfDoctor, doctorID);
                }
                return;
            }
        }

        public class LevelUpDoctor : ResultCommand<CommandApi.LevelUpDoctor.Result>
        {
            /// <summary>
            /// Fields come from the tuning requirements, not from what was actually charged. A
            /// token or conversion upgrade still reports the tuning price and duplicates.
            /// </summary>
            public struct Result
            {
                public int NewDoctorLevel;
                public int Duplicates;
                public CurrencyDict Price;

                public Result(DoctorsTuningData.LevelUpgradeRequirements requirements, int newDoctorLevel)
                {
                    this.NewDoctorLevel = newDoctorLevel;
                    this.Duplicates = requirements.Duplicates;
                    this.Price = requirements.Price;
                }
            }
            private string DoctorId;
            /// <summary>
            /// When true, any currency the player lacks is charged in "Regular" currency instead of
            /// failing outright.
            /// </summary>
            private bool RegularConversion;
            /// <summary>
            /// When true, the cost is one DoctorUpgradeToken and no duplicates are consumed.
            /// </summary>
            private bool UseDoctorUpgradeToken;

            public LevelUpDoctor(string DoctorId, bool RegularConversion = false, bool UseDoctorUpgradeToken = false)
            {
                this.DoctorId = DoctorId;
                this.RegularConversion = RegularConversion;
                this.UseDoctorUpgradeToken = UseDoctorUpgradeToken;
            }

            /// <summary>
            /// Picks the charge first, either the tuning price or one upgrade token, then validates
            /// it in one of two ways. In the normal path CanAffordUpgrade checks currency and
            /// duplicates, with the token flag passed in. In the conversion path shortfalls are
            /// re-priced in Regular and the whole converted charge must be affordable. Only after
            /// validation does the level rise, duplicates drop (unless a token was used) and the
            /// charge leave the balance.
            /// </summary>
            internal override CommandApi.LevelUpDoctor.Result Execute(GameStateData gs, CommandContext context)
            {
                DoctorFunctions DoctorFunctions = DoctorFunctions.Create(gs, context.tuning);
                DoctorsStateData.Doctor Doctor;
                if (!gs.Doctors.Owned.TryGetValue(DoctorId, out Doctor))
                {
                    throw new InvalidCommandException(String.Format("Could not find Doctor '{0}'.", DoctorId));
                }

                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);

                DoctorsTuningData.DoctorDef DoctorData = context.tuning.doctors.Doctors[DoctorId];

                DoctorsTuningData.LevelUpgradeRequirements requirements = DoctorFunctions.GetDoctorLevelUpgradeRequirements(DoctorId);
                CurrencyDict currencyToSubtract = requirements.Price;
                if (UseDoctorUpgradeToken)
                {
                    currencyToSubtract = new CurrencyDict("DoctorUpgradeToken", 1);
                }
                if (!RegularConversion)
                {
                    bool currencyRequirementsSatisfied, dupeRequirementsSatisfied;
                    DoctorFunctions.CanAffordUpgrade(DoctorId, out currencyRequirementsSatisfied, out dupeRequirementsSatisfied, UseDoctorUpgradeToken);

                    if (!currencyRequirementsSatisfied)
                    {
                        throw new InvalidCommandException(String.Format("Not enough currency '{0}'.", DoctorId));
                    }
                    if (!dupeRequirementsSatisfied)
                    {
                        throw new InvalidCommandException(String.Format("Not enough duplicates '{0}'.", DoctorId));
                    }
                }
                else
                {
                    // The conversion path checks duplicates on its own, and skips that check when
                    // a token pays for the upgrade.
                    if (!UseDoctorUpgradeToken && !DoctorFunctions.CanAffordDoctorsForUpgrade(DoctorId))
                    {
                        throw new InvalidCommandException(String.Format("Not enough duplicates '{0}'.", DoctorId));
                    }
                    CurrencyDict convertedPrice = new CurrencyDict(currencyToSubtract);
                    int additionalCost = 0;
                    // The keys are copied into a list first, so the loop can change convertedPrice
                    // while it iterates.
                    List<string> currencyTypes = new List<string>(convertedPrice.Keys);

                    foreach (var currencyName in currencyTypes)
                    {
                        int currencyAmount = currencyFunctions.GetBalance(currencyName);
                        int currencyCost = convertedPrice[currencyName];
                        // A currency is converted only when the balance is below its cost. For
                        // example, a cost of 100 against a balance of 60 changes that entry by 60
                        // − 100 = −40, and the 40-unit shortfall is priced in Regular and added to
                        // additionalCost.
                        if (currencyAmount < currencyCost)
                        {
                            convertedPrice.ChangeCurrency(currencyName, currencyAmount - currencyCost);
                            additionalCost += currencyFunctions.GetConvertedRegularCurrencyAmount(currencyName, (currencyCost - currencyAmount));
                        }
                    }
                    // Every shortfall is summed into one Regular entry, then the whole converted
                    // dictionary is checked against the balance before it becomes the charge.
                    convertedPrice.ChangeCurrency("Regular", additionalCost);
                    currencyToSubtract = convertedPrice;

                    if (!currencyFunctions.CanAfford(currencyToSubtract))
                    {
                        throw new InvalidCommandException(String.Format("Cannot afford converted regular currency Level Up for '{0}'.", DoctorId));
                    }
                }

                // Runs only after the chosen path has accepted the cost. Duplicates are kept when
                // a token paid for the upgrade.
                Doctor.DoctorLevel++;
                if (!UseDoctorUpgradeToken)
                {
                    Doctor.Duplicates -= requirements.Duplicates;
                }

                currencyFunctions.SubtractFromBalance(context, currencyToSubtract);

                return new CommandApi.LevelUpDoctor.Result(requirements, Doctor.DoctorLevel);
            }
        }

        public class ViewedNewDoctor : Command
        {
            private string doctorID;
            public ViewedNewDoctor(string doctorID)
            {
                this.doctorID = doctorID;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Only an id currently in NewDoctors can be marked viewed. A second call for the
                // same id throws.
                if (!gs.Doctors.NewDoctors.Contains(doctorID))
                {
                    throw new InvalidCommandException("DoctorId is not new.");
                }
                gs.Doctors.NewDoctors.Remove(doctorID);

                return;
            }
        }



		// energy

		public class SetEnergyCount : Command
        {
            private int delta;
            public SetEnergyCount(int delta)
            {
                this.delta = delta;
            }
            /// <summary>
            /// The client sends how many energy units it expects. The server works out the count
            /// from the time passed since the next-energy time and rejects any mismatch, so energy
            /// cannot be claimed early or in excess.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
                EnergyFunctions energyFunctions = EnergyFunctions.Create(gs, context.tuning);
                CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);



                //New Time Since Last Energy
                TimeSpan sinceLastEnergy = commandTime - energyFunctions.GetNextEnergyTime();
                // Floor of elapsed periods plus one. With TimeToNext 300 and 650 seconds past the
                // next-energy time, floor(2.17) + 1 = 3. A call made before that time gives 0 or
                // less, which never passes the checks below.
                int rewardCount = (int) Math.Floor(sinceLastEnergy.TotalSeconds / context.tuning.energy.TimeToNext) + 1;

                //Enforcing a certain amount of energy
                if (this.delta != rewardCount)
                {
                    throw new InvalidCommandException($"Energy Delta Mismatch!: Provided {this.delta} vs. Calculcated {rewardCount}!");
                }
                else if (this.delta == 0)
                {
                    // Not Allowed to be zero
                    throw new InvalidCommandException("Zero Energy Delta");
                }

                int currentEnergyCount = currencyFunctions.GetBalance("Energy");

                // Keeps the new balance within 0 to MaxCount and adds only the difference. For
                // example, current 8, delta 3 and MaxCount 10 give min(11, 10) = 10, so 2 is
                // added.
                int energyToAdd = Math.Max(Math.Min(currentEnergyCount + delta, context.tuning.energy.MaxCount), 0) - currentEnergyCount;
                currencyFunctions.AddToBalance(context, "Energy", energyToAdd);

                // Moves the regen timestamp to this command's time, so the next count starts from
                // here.
                gs.Energy.TimeStamp = commandTime.Ticks;

                return;
            }
        }

        public class SurveyClicked : Command
        {
            public SurveyClicked()
            {

            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                gs.User.hasClickedSurvey = true;
            }
        }

        public class UpdatePlayerName : ResultCommand<CommandApi.UpdatePlayerName.Result>
        {
            public class Result
            {
                public string name;
                public bool success;
            }

            string name;
            public UpdatePlayerName(string name)
            {
                this.name = name;
            }
            /// <summary>
            /// Stores at most the first 24 characters of the name as the user id. A 30-character
            /// name keeps characters 0 to 23. The result always reports success along with the
            /// stored value.
            /// </summary>
            internal override CommandApi.UpdatePlayerName.Result Execute(GameStateData gs, CommandContext context)
            {
                gs.User.Id = name.Substring(0, Math.Min(24, name.Length));
                gs.User.HasChangedName = true;
                return new CommandApi.UpdatePlayerName.Result
                {
                    name = gs.User.Id,
                    success = true,
                };

            }
        }

		public class CreateNewGameState : Command
		{
			public CreateNewGameState()
			{

			}

		    /// <summary>
		    /// Falls back to an empty state object when none is given, then fills it through the
		    /// shared static Create.
		    /// </summary>
		    internal override void Execute(GameStateData gs, CommandContext context)
		    {
			    if (gs == null)
			    {
				    gs = GameStateData.CreateEmpty();
			    }
			    Create(gs, context);
			}

		    /// <summary>
		    /// Builds every state section afresh in a fixed order. Doctors and Cards are created
		    /// before their starter items are granted into them. Puzzle, Trophies, MatchResult and
		    /// WeeklyTournament are only constructed, with no Create call. One rewards object
		    /// collects all starter grants and is then dropped.
		    /// </summary>
		    internal static void Create(GameStateData gs, CommandContext context)
		    {
			    gs.User = new UserData();
			    gs.User.Create(context);

			    gs.Currency = new CurrencyData();
			    gs.Currency.Create(context);

			    gs.Energy = new EnergyStateData();
			    gs.Energy.Create(context);

			    gs.Puzzle = new PuzzleStateData();


			    gs.Doctors = new DoctorsStateData();
			    gs.Doctors.Create(context);

			    GrantedRewards rewards = new GrantedRewards();
			    List<Tuple<string, int>> starterDoctors = new List<Tuple<string, int>>();
			    context.tuning.doctors.StarterDoctors.ForEach(doctorId => {
				    starterDoctors.Add(Tuple.Create(doctorId, 1));
			    });
			    RewardFunctions.GrantDoctors(gs.Doctors, context.tuning.doctors, starterDoctors, ref rewards);
			    // Clears NewDoctors after granting, so the starter doctors begin outside the
			    // new-doctor list whatever the grant added to it.
			    gs.Doctors.NewDoctors.Clear();


			    gs.Tutorial = new TutorialStateData();
			    gs.Tutorial.Create(context);

			    gs.Cards = new CardsStateData();
			    gs.Cards.Create(context);
			    // Grants one copy of each starter card, then appends the same ids to the active
			    // deck, so every starter card in the deck is also owned.
			    RewardFunctions.GrantCards(gs.Cards, context.tuning.cards, context.tuning.cards.StarterCards.ConvertAll(cardId => Tuple.Create(cardId, 1)), ref rewards);
			    gs.Cards.Decks[gs.Cards.ActiveDeck].AddRange(context.tuning.cards.StarterCards);

			    gs.Crates = new CrateStateData();
			    gs.Crates.Create(context);

			    gs.Trophies = new TrophyStateData();
			    gs.MatchResult = new MatchResultStateData();
			    gs.WeeklyTournament = new TournamentStateData();

			    return;

            }
		}

		/// <summary>
		/// Builds a complete bot game state meant to match an opponent. The bot either copies a
		/// given loadout or builds a deck whose cards and levels follow the opponent's deck
		/// strength and division. It ends with a simulated match record and the trophies that
		/// record earns.
		/// </summary>
		public class CreateNewBotGameState : Command
		{
			private CardFunctions opponentCards;
			private int oppDivision;
			private MatchRecord record;
            /// <summary>
            /// Null unless the four-argument constructor is used. When set, it replaces the
            /// generated deck entirely.
            /// </summary>
            private string[] loadout;

            public CreateNewBotGameState(CardFunctions opponentCards, int division, MatchRecord record)
			{
				this.oppDivision = division;
				this.record = record;
				this.opponentCards = opponentCards;
                loadout = null;
			}

			public CreateNewBotGameState(string[] loadout, CardFunctions opponentCards, int division, MatchRecord record)
			{
				this.oppDivision = division;
				this.record = record;
				this.opponentCards = opponentCards;
                this.loadout = loadout;
            }

            public class OpponentCard
			{
				/// <summary>
				/// Rarity is used as an index into this array, so it must be 0 to 3. For example,
				/// rarity 2 at level 4 normalizes to 3 + 4 = 7.
				/// </summary>
				public static int[] rarityLevelMap = { 0, 0, 3, 6 }; //Epic starts at 0 instead of 2 to smooth things out

				public int level;
				public int normalizedLevel;
				public int rarity;
				public string cardId;

				public OpponentCard()
				{
					// just so we can serialize
				}
			}

			internal override void Execute(GameStateData gs, CommandContext context)
			{
				if (gs == null)
				{
					gs = GameStateData.CreateEmpty();
				}
				// Starts from a fresh player state, so the bot holds the usual starter cards and
				// doctors before its own deck is built.
				CommandApi.CreateNewGameState.Create(gs, context);


				gs.User.Id = $"{context.r.Choice(context.tuning.bots.DynamicBotNames)}";

				CardFunctions myCards = CardFunctions.Create(gs, context.tuning);
				List<OpponentCard> opponentCardSummary = new List<OpponentCard>();
				// newActiveDeck starts as a copy of the opponent's deck. Its slots are indexed by
				// CardFieldPosition, and they are overwritten below.
				List<string> activeDeck = opponentCards.ActiveDeckCards(); 
				List<string> newActiveDeck = new List<string>(activeDeck);
				GrantedRewards rewards = new GrantedRewards();


				if (loadout == null)
				{
					int totalLevel = 0, maxCardLevel = 0;
                    foreach (string cardId in activeDeck)
					{
						int level = opponentCards.GetCardLevel(cardId);
						maxCardLevel = Math.Max(level, maxCardLevel);
						int rarity = opponentCards.GetCardRarity(cardId);
						int normalizedLevel = OpponentCard.rarityLevelMap[rarity] + level;
						totalLevel += normalizedLevel;
						opponentCardSummary.Add(new OpponentCard()
						{
							cardId = cardId,
							level = level,
							normalizedLevel = normalizedLevel,
							rarity = rarity
						});
					}

					// Rounded mean normalized level. For example, normalized levels 5, 6 and 8
					// give 19 / 3 ≈ 6.33, which rounds to 6.
					int averageLevel = (int)Math.Round((float)totalLevel / (float)activeDeck.Count);
					hhDictionary<CardFieldPosition, List<string>> positionMap = myCards.GenerateCardsAvailableAtDivisionByPosition(oppDivision);

					hhDictionary<CardFieldPosition, List<string>> starterCards = new hhDictionary<CardFieldPosition, List<string>>();
					hhDictionary<CardFieldPosition, List<string>> bankedCards = new hhDictionary<CardFieldPosition, List<string>>();

					foreach (var pos in positionMap)
					{
						// Sorted by ascending salary cost, so index 0 in each position list is the
						// cheapest card. That card becomes the position's starter, and the rest
						// are banked for upgrades.
						positionMap[pos.Key].Sort((a, b) => myCards.GetCardSalaryCost(a) - myCards.GetCardSalaryCost(b));

						starterCards[pos.Key] = new List<string>();
						bankedCards[pos.Key] = new List<string>();
						for (int i = 0; i < positionMap[pos.Key].Count; i++)
						{
							string card = positionMap[pos.Key][i];
							if (i == 0)
							{
								starterCards[pos.Key].Add(card);
							}
							else
							{
								bankedCards[pos.Key].Add(card);
							}

						}
					}

					List<OpponentCard> summaryShuffled = opponentCardSummary;
					// Random order decides which opponent cards claim starter cards first.
					context.r.Shuffle(summaryShuffled);
					foreach (var summaryCard in summaryShuffled)
					{
						CardFieldPosition cardPosition = myCards.GetCardFieldPosition(summaryCard.cardId);
						// Draws a starter card for the same field position the opponent card
						// fills, grants it to the bot, and places it in that position's slot.
						string newCard = context.r.TakeItem(starterCards[cardPosition]);
						RewardFunctions.GrantCard(gs.Cards, context.tuning.cards, newCard, 1, ref rewards);
						newActiveDeck[(int)cardPosition] = newCard;
					}

					int salaryCap = myCards.GetSalaryCap(oppDivision);
					int salaryCost = myCards.GetSalaryCostForActiveDeck();
					int i2 = 0;
					// Runs once per position in bankedCards. Picks of a position with an empty
					// bank still use up an iteration, because i2 is incremented in the loop
					// condition.
					while (i2++ < bankedCards.Count)
					{
						CardFieldPosition i = (CardFieldPosition)context.r.Next(0, 10);
						if (bankedCards[i].Count == 0)
						{
							continue;
						}

						string toReplace = context.r.TakeItem(bankedCards[i]);
						string oldActive = newActiveDeck[(int)i];
						// The deck cost if this slot were swapped. For example, a total of 90 with
						// the old card at 10 and the new at 15 gives 95. Against a cap of 100 the
						// swap is accepted.
						int tempSalaryCost = salaryCost - myCards.GetCardSalaryCost(oldActive) + myCards.GetCardSalaryCost(toReplace);
						if (tempSalaryCost > salaryCap)
						{
							// Going over the cap ends all upgrading, not only this attempt.
							break;
						}
						// Only a strictly more expensive card replaces the current one. Cheaper or
						// equal banked cards are drawn and discarded.
						if (tempSalaryCost > salaryCost)
						{
							RewardFunctions.GrantCard(gs.Cards, context.tuning.cards, toReplace, 1, ref rewards);
							newActiveDeck[(int)i] = toReplace;
							salaryCost = tempSalaryCost;
						}
					}

					foreach (string cardId in newActiveDeck)
					{
						int rarity = context.tuning.cards.Cards[cardId].Rarity;
						// Each card level aims at the deck average minus its rarity offset, plus
						// rounded Gaussian noise, and is clamped to between 1 and the opponent's
						// highest card level. For example, average 6, rarity 2 (offset 3) and
						// noise +1 give 4, which stays 4 when the maximum is 5.
						int level = averageLevel - OpponentCard.rarityLevelMap[rarity] + (int)Math.Round(context.r.NextGauss(0f, 1f));
						level = Math.Min(maxCardLevel, Math.Max(1, level));
						gs.Cards.Owned[cardId].Level = level;
					}
				}
				else
				{
					// Loadout entries fill deck slots by index, so the loadout must not be longer
					// than the deck. Each card is granted first so that SetDeckContents accepts
					// it.
					for (int i = 0; i < loadout.Length; i++)
                    {
                        string cardId = loadout[i];
                        RewardFunctions.GrantCard(gs.Cards, context.tuning.cards, cardId, 1, ref rewards);
						newActiveDeck[i] = cardId;
					}
                }

				
				// Reuses the deck command, whose ownership check passes because every placed card
				// was granted or was a starter card.
				new CommandApi.SetDeckContents(newActiveDeck).Execute(gs, context);

				MatchRecord botRecord = new MatchRecord();
				// Each count is drawn around the player's record with a spread of 5% and at least
				// 1. Wins 40 gives a spread of 2. Wins and losses floor at 0, and draws floor at
				// 1.
				botRecord.Wins = Math.Max(0, (int)context.r.NextGauss(record.Wins, Math.Max(record.Wins * 0.05f, 1)));
				botRecord.Losses = Math.Max(0, (int)context.r.NextGauss(record.Losses, Math.Max(record.Losses * 0.05f, 1)));
				botRecord.Draws = Math.Max(1, (int)context.r.NextGauss(record.Draws, Math.Max(record.Draws * 0.05f, 1)));

				TrophyFunctions trophyFunctions = TrophyFunctions.Create(gs, context.tuning);

				// Trophies go straight into the balance for the simulated record, then the
				// max-trophy tracker is updated to include them.
				gs.Currency.balance.AddCurrency(new CurrencyDict(CurrencyType.Trophy.ToString(), trophyFunctions.ComputeTrophiesForRecord(botRecord)));
				trophyFunctions.UpdateMaxTrophyCount(context);
			}
		}

		public class StartMatch : Command
		{
			private readonly string opponentId;
			private readonly string matchId;
			private readonly string matchType;
			private readonly CurrencyDict wager;

            private readonly string tournamentId;

			public StartMatch(string opponentId, string matchId, string matchType, CurrencyDict wager)
			{
				this.opponentId = opponentId;
				this.matchId = matchId;
				this.matchType = matchType;
				this.wager = wager;
			}

			/// <summary>
			/// Records the match setup in MatchInput, including whatever tournament is active when
			/// the match starts, so EndMatch can credit that tournament.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				var tournamentId = gs.WeeklyTournament.ActiveTournamentId;
				gs.MatchInput = new MatchInputStateData(opponentId, matchId, matchType, tournamentId, wager);

				return;
			}
		}

		public class EndMatch : ResultCommand<GrantedRewards>
		{

			public double[] scores;

			public EndMatch(double[] scores)
			{
				this.scores = scores;
			}

			/// <summary>
			/// Requires a started match. It may queue a destruction crate, then scores the result,
			/// adds trophies, moves mission crate progress, updates the max-trophy count and the
			/// tournament record, and finally clears MatchInput so the same match cannot be ended
			/// twice.
			/// </summary>
			internal override GrantedRewards Execute(GameStateData gs, CommandContext context)
			{
				if(gs.MatchInput == null) {
					throw new InvalidCommandException("Match Never Started!");
				}
				CrateFunctions crateFunctions = CrateFunctions.Create(gs, context.tuning);

				if (crateFunctions.CanAddCrate("Destruction", commandTime))
				{
					new CommandApi.AddDestructionCrate().Execute(gs, context);
				}

				GrantedRewards rewards = new GrantedRewards();

				// scores[0] is the player and scores[1] the opponent, so at least two entries are
				// needed. For example, 3 vs 1 is a Win, and equal scores stay a Draw.
				MatchResult result = MatchResult.Draw;
				if(scores[0] > scores[1]) {
					result = MatchResult.Win;
				}
				else if (scores[0] < scores[1]) {
					result = MatchResult.Loss;
				}

				gs.MatchResult.result[result] += 1;

				// Trophies come from the tuning PointMap, keyed by the result name ("Win", "Loss"
				// or "Draw").
				int trophiesToAdd = context.tuning.match.PointMap[result.ToString()];

                rewards.SetCurrency(new CurrencyDict(CurrencyType.Trophy.ToString(), trophiesToAdd));

				CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);
				currencyFunctions.AddToBalance(context, rewards.currency);

                // Trophies earned also count toward an active destruction crate's Progress, which
                // OpenDestructionCrate compares against Target.
                if(crateFunctions.IsDestructionCrateActive()) {
                    gs.Crates.MissionCrate.Progress += trophiesToAdd;
                }

				TrophyFunctions trophyFunctions = TrophyFunctions.Create(gs, context.tuning);
				trophyFunctions.UpdateMaxTrophyCount(context);

                // Must run before MatchInput is cleared, because UpdateMatchResults returns early
                // when MatchInput is null.
                UpdateMatchResults(gs, gs.MatchInput.tournamentId, result, this.scores, commandTime);

				gs.MatchInput = null;

				return rewards;
			}

			/// <summary>
			/// Does nothing outside a tournament, or when the tournament entry is gone. Otherwise
			/// it adds one to the result count and adds goals, with scores truncated to int, so 2.7
			/// counts as 2.
			/// </summary>
			private void UpdateMatchResults(GameStateData gs, string tournamentId, MatchResult matchResult, double[] scores, DateTime time)
			{
				if (tournamentId != null)
				{

					TournamentStateData.TournamentEntry tournament = gs.WeeklyTournament.tournaments.getValue(tournamentId);
					if (tournament == null)
					{
						return;
					}

					if (gs.MatchInput == null)
					{
						return;
					}

					tournament.userRecord[matchResult] += 1;
					tournament.userRecord.GoalsScored	+= (int)scores[0];
					tournament.userRecord.GoalsConceded += (int)scores[1];
				}
			}
		}

		// Puzzle Api

		public class StartPuzzle : Command
		{
			public readonly int levelNum;

			public StartPuzzle(int levelNum)
			{
				this.levelNum = levelNum;
			}

			/// <summary>
			/// Checks affordability, stores the puzzle input with the currently equipped doctors,
			/// clears any previous result, then charges the level cost. EndPuzzle requires the
			/// input set here and no result yet.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				PuzzleFunctions puzzleFunctions = PuzzleFunctions.Create(gs, context.tuning);
				CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);

				if (!puzzleFunctions.GetCanAfford(levelNum))
				{
					throw new InvalidCommandException($"Can't Afford to Start Level: {levelNum}!");
				}

				gs.Puzzle.puzzleInput = new PuzzleInputStateData(levelNum, DoctorFunctions.Create(gs, context.tuning).ActiveDeckDoctors());
				gs.Puzzle.puzzleResult = null;

				CurrencyDict puzzleCost = puzzleFunctions.GetCost(levelNum);

				bool activeEnergyTimer = false;
				int currentEnergy;
				// The timer is reset only when energy is currently full and the level costs
				// energy, so regeneration counts from the moment energy first drops below the
				// maximum.
				if (gs.Currency.balance.TryGetValue("Energy", out currentEnergy) && puzzleCost.ContainsKey("Energy"))
				{
					activeEnergyTimer = currentEnergy == context.tuning.energy.MaxCount;
				}

				if (activeEnergyTimer) {
					gs.Energy.TimeStamp = ServerTime.UtcNowTicks;
				}

				// Charged after the full-energy test, which must see the balance from before the
				// cost.
				currencyFunctions.SubtractFromBalance(context, puzzleCost);

				return;
			}
		}

		public class EndPuzzle : ResultCommand<bool>
		{

			PuzzleResult result;
			CurrencyDict collectionRewards;
			int remainingMoves;

			public EndPuzzle(PuzzleResult result, CurrencyDict collectionRewards, int remainingMoves)
			{
				this.result = result;
				this.collectionRewards = collectionRewards;
				this.remainingMoves = remainingMoves;
			}

			/// <summary>
			/// Requires a started puzzle that has not yet ended. It works out the outcome, updates
			/// progress and stores a PuzzleResultStateData holding the pending rewards. The claim
			/// commands grant those rewards later, and only the first-win flag is returned.
			/// </summary>
			internal override bool Execute(GameStateData gs, CommandContext context)
			{
				if(gs.Puzzle.puzzleInput == null) {
					throw new InvalidCommandException("Level Never Started!");
				}
				if(gs.Puzzle.puzzleResult != null) {
					throw new InvalidCommandException("Level Already Ended!");
				}

				int levelNum = gs.Puzzle.puzzleInput.levelNum;
				PuzzleFunctions puzzleFunctions	= PuzzleFunctions.Create(gs, context.tuning);
				PuzzleResultDetailed detailedResult;

				bool firstWin = false;
				CurrencyDict remainingMoveRewards = null;
				List<RewardItem> mainRewards = null;


				if(result == PuzzleResult.Win) {
					CurrencyDict puzzleCost = puzzleFunctions.GetCost(levelNum);
					// A win refunds the level's cost to the balance straight away.
					CurrencyFunctions.Create(gs, context.tuning).AddToBalance(context, puzzleCost);
					remainingMoveRewards = puzzleFunctions.GetRemainingMovesBonusRewards(levelNum, this.remainingMoves);
					// First win means levelNum ≥ unlockedLevel. With unlocked 7, winning level 7
					// sets unlocked to 8, and winning level 5 is a repeat win.
					if(levelNum + 1 > gs.Puzzle.unlockedLevel) {
						detailedResult = PuzzleResultDetailed.FirstWin;
						gs.Puzzle.unlockedLevel = levelNum + 1;
						firstWin = true;
						mainRewards = puzzleFunctions.GetFirstWinRewards(levelNum);
						// Adds one GachaToken per first-win reward item to the collection rewards
						// passed in. OpenNextLootBox spends these tokens.
						collectionRewards.AddCurrency(new CurrencyDict("GachaToken", mainRewards.Count));
                    } else {
						detailedResult = PuzzleResultDetailed.RepeatWin;
					}
				} else {
					// Losing the current frontier level is a blocked loss, which still gives
					// rewards and one GachaToken. Losing any other level gives nothing.
					if(levelNum == gs.Puzzle.unlockedLevel) {
						detailedResult = PuzzleResultDetailed.BlockedLoss;
						mainRewards = puzzleFunctions.GetBlockedLossRewards(context, levelNum);
						collectionRewards.AddCurrency(new CurrencyDict("GachaToken", 1));
					} else {
						detailedResult = PuzzleResultDetailed.RepeatLoss;
					}
				}

				gs.Puzzle.puzzleResult = new PuzzleResultStateData(detailedResult, this.remainingMoves, collectionRewards, remainingMoveRewards, mainRewards);

				return firstWin;
			}
		}

		public class ClaimPuzzleResultRewards : Command
		{
			public ClaimPuzzleResultRewards()
			{

			}

			/// <summary>
			/// Grants the pending collection and completion-bonus currency, then sets both fields
			/// to null. puzzleResult itself stays, so loot can still be opened.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				if(gs.Puzzle.puzzleResult == null) {
					throw new InvalidCommandException("Missing puzzle result rewards!");
				}

				CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);

				currencyFunctions.AddToBalance(context, gs.Puzzle.puzzleResult.collectionRewards);
				gs.Puzzle.puzzleResult.collectionRewards = null;
				currencyFunctions.AddToBalance(context, gs.Puzzle.puzzleResult.completionBonusRewards);
				gs.Puzzle.puzzleResult.completionBonusRewards = null;

				return;
			}
		}

		public class OpenNextLootBox : ResultCommand<RewardItem>
		{
            private bool RegularCurrency;
            public OpenNextLootBox(bool useRegularCurrency = false)
            {
                this.RegularCurrency = useRegularCurrency;
            }

			/// <summary>
			/// Each box costs one GachaToken, or its Regular equivalent when useRegularCurrency is
			/// set. Affordability is checked before anything is taken. Queued loot items are handed
			/// out first, in order. When none are left, a fresh draw comes from the level's default
			/// pool, which needs puzzleInput to still be set.
			/// </summary>
			internal override RewardItem Execute(GameStateData gs, CommandContext context)
			{
				PuzzleResultStateData puzzleResult = gs.Puzzle.puzzleResult;
				if(puzzleResult == null) {
					throw new InvalidCommandException("Missing puzzle result rewards!");
				}
				CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);

				CurrencyDict currencyToSubtract = new CurrencyDict();

                if(!this.RegularCurrency)
                {
                    currencyToSubtract.ChangeCurrency("GachaToken", 1);
                }
                else
                {
                    int currencyAmount = currencyFunctions.GetConvertedRegularCurrencyAmount("GachaToken", 1);
                    currencyToSubtract.ChangeCurrency("Regular", currencyAmount);
                }

                if (!currencyFunctions.CanAfford(currencyToSubtract))
				{
					throw new InvalidCommandException($"Can't Afford to Open Next Loot Box!");
				}

				currencyFunctions.SubtractFromBalance(context, currencyToSubtract);


				RewardItem rewardItem = null;
				if(puzzleResult.lootRewards != null && puzzleResult.lootRewards.Count > 0) {
					rewardItem = puzzleResult.lootRewards[0];
					// Removes the item it hands out, so ClaimLootRewards does not grant it again.
					puzzleResult.lootRewards.RemoveAt(0);
				} else {
					int levelNum = gs.Puzzle.puzzleInput.levelNum;
					LootFunctions lootFunctions = LootFunctions.Create(gs, context.tuning);
					rewardItem = lootFunctions.DoLootDraw(context, PuzzleFunctions.Create(gs, context.tuning).GetDefaultLootPoolId(levelNum))[0];
				}

				// Currency and doctors from the box are granted here, straight away, not at the
				// final claim.
				CurrencyDict currency = rewardItem.Currency;
				if(currency != null) {
					CurrencyFunctions.Create(gs, context.tuning).AddToBalance(context, currency);
				}

				List<Tuple<string, int>> doctorsRewardItem = rewardItem.Doctors;
				if(doctorsRewardItem != null) {
					GrantedRewards doctorRewards = new GrantedRewards();
					RewardFunctions.GrantDoctors(gs.Doctors, context.tuning.doctors, doctorsRewardItem, ref doctorRewards);
				}

				return rewardItem;
			}
		}

		public class ClaimLootRewards : Command
		{
			public ClaimLootRewards()
			{

			}

			/// <summary>
			/// Grants every loot item still queued, then clears both puzzleResult and puzzleInput.
			/// This ends the puzzle cycle, so EndPuzzle and the loot commands throw until the next
			/// StartPuzzle.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				if(gs.Puzzle.puzzleResult == null) {
					throw new InvalidCommandException("Missing puzzle result rewards!");
				}

				CurrencyFunctions currencyFunctions = CurrencyFunctions.Create(gs, context.tuning);

				if(gs.Puzzle.puzzleResult.lootRewards != null) {
					GrantedRewards rewards = new GrantedRewards();
					foreach (RewardItem rewardItem in gs.Puzzle.puzzleResult.lootRewards)
					{
						CurrencyDict currency = rewardItem.Currency;
						if(currency != null) {
							currencyFunctions.AddToBalance(context, currency);
						}

						List<Tuple<string, int>> doctorsRewardItem = rewardItem.Doctors;
						if (doctorsRewardItem != null) {
							RewardFunctions.GrantDoctors(gs.Doctors, context.tuning.doctors, doctorsRewardItem, ref rewards);
						}
					}


				}

				gs.Puzzle.puzzleResult = null;
				gs.Puzzle.puzzleInput = null;

				return;
			}
		}
		public class DoLootDraw : ResultCommand<List<RewardItem>>
		{
			private readonly string lootDrawId;
			public DoLootDraw(string lootDrawId)
			{
				this.lootDrawId = lootDrawId;
			}

			/// <summary>
			/// Forwards the pool id to LootFunctions and returns the list it produces.
			/// </summary>
			internal override List<RewardItem> Execute(GameStateData gs, CommandContext context)
			{
				return LootFunctions.Create(gs, context.tuning).DoLootDraw(context, this.lootDrawId);
			}
		}

		// tournament

		public class UpdateLeaderboardLastViewed : Command
		{
			public UpdateLeaderboardLastViewed()
			{
				
			}

			/// <summary>
			/// Records when and which tournament the leaderboard was last viewed. The player's
			/// record is copied into a new MatchRecord through Add, so the stored snapshot is a
			/// separate object from the live entry.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				var tournament = gs.WeeklyTournament;
				tournament.LastViewedTournamentTime = commandTime;
				tournament.LastViewedTournamentId = tournament.ActiveTournamentId;
				if (!string.IsNullOrEmpty(tournament.LastViewedTournamentId))
				{
					tournament.LastViewedTournamentRecord = new MatchRecord();
					tournament.LastViewedTournamentRecord.Add(gs.WeeklyTournament.tournaments[tournament.LastViewedTournamentId].userRecord);
				}
			}
		}

		public class CreateWeeklyTournament : Command
		{
			public TournamentStateData.DailyTrophyType dailyTrophyType;

			public CreateWeeklyTournament(TournamentStateData.DailyTrophyType dailyTrophyType)
			{
				this.dailyTrophyType = dailyTrophyType;
			}

			/// <summary>
			/// Does nothing while the current tournament is still running. The new entry is seeded
			/// with the serialized state of the context RNG.
			/// </summary>
			internal override void Execute(GameStateData gs, CommandContext context)
			{
				if (!gs.WeeklyTournament.IsComplete(null))
				{
					return;
				}

				var tournament = new TournamentStateData.TournamentEntry(JObject.FromObject(context.r.GetState()));

				var tournamentTuningKey = dailyTrophyType.ToString();
				var tournamentInfo = context.tuning.tournaments.Tournaments[tournamentTuningKey];

				tournament.tuningId = tournamentTuningKey;

				tournament.dailyTrophyType = dailyTrophyType;

				tournament.Duration = tournamentInfo.Duration;
				var baseTime = new DateTime(2018, 11, 01);
				var scheduleStart = tournamentInfo.StartTime;
				// Without a scheduled start in tuning, the tournament starts at the current server
				// time. With one, the start is aligned to the last whole period. For example, a
				// start 17 days back and a 7-day Duration give Iter = 2, so it runs from 14 to 21
				// days after the scheduled start.
				if (scheduleStart == default(DateTime)) {
					scheduleStart = baseTime;
				}
				var elapsedTime = commandTime - scheduleStart;
				var Iter = (int)(elapsedTime.Ticks / tournament.Duration.Ticks);
				if (scheduleStart == baseTime) {
					tournament.StartTime = ServerTime.UtcNow;
				}
				else {
					tournament.StartTime = scheduleStart + TimeSpan.FromTicks(Iter * tournament.Duration.Ticks);
				}
				tournament.EndTime = tournament.StartTime + tournament.Duration;
				tournament.userRecord = new MatchRecord();

				// The id combines the trophy type, the tuning start time and the period index, so
				// each scheduled period gets a distinct key.
				var tournamentId = $"{dailyTrophyType}_{tournamentInfo.StartTime}_{Iter}";

				gs.WeeklyTournament.ActiveTournamentId = tournamentId;
				gs.WeeklyTournament.tournaments.Add(tournamentId, tournament);

			}
		}

		public class ClaimTournamentReward : ResultCommand<List<ClaimTournamentReward.Result>>
		{
			public class Result
			{
				public string tournamentId;

				public string tournamentTuningKey;

				public DateTime tournamentStart;

				public DateTime tournamentEnd;

				public SimUtil.SimState finalLeaderboard;

				public int finalRank;

				public GrantedRewards rewards;
			}

			/// <summary>
			/// True once at least Duration has passed since StartTime by the server clock.
			/// </summary>
			public bool IsComplete(TournamentStateData.TournamentEntry t)
			{
				return ServerTime.UtcNow - t.StartTime >= t.Duration;
			}

			/// <summary>
			/// Finalizes each tournament that the tournament state reports complete. It runs the
			/// simulation up to the entry's EndTime, reads the player's rank, and opens a reward
			/// crate when the rank bracket names a crate present in tuning. Otherwise the result's
			/// rewards stay null. Finished entries are removed only after the loop, so the
			/// dictionary is not changed while it is being enumerated.
			/// </summary>
			internal override List<Result> Execute(GameStateData gs, CommandContext context)
			{

				hhDictionary<string, TournamentStateData.TournamentEntry> tournaments = gs.WeeklyTournament.tournaments;

				List<Result> rewards = new List<Result>();

				foreach(var kv in tournaments) {
					var entry = kv.Value;
					var key = kv.Key;

					if (gs.WeeklyTournament.IsComplete(key))
					{
						var reward = new Result();
						var result = TournamentSim.UpdateDailyTrophy(gs, context.tuning, entry.EndTime, key, true);
						reward.finalLeaderboard = result;
						reward.tournamentId = key;
						reward.tournamentTuningKey = entry.tuningId;
						reward.tournamentStart = entry.StartTime;
						reward.tournamentEnd = entry.EndTime;

						var finalRank = result.GetRank(result.userEntry);
						reward.finalRank = finalRank;
						Console.WriteLine("User Team finished in rank: " + finalRank);
						var bracket = TournamentFunctions.Create(gs, context.tuning).GetRewardForRank(entry.tuningId, finalRank);
						if (bracket != null &&
								!string.IsNullOrEmpty(bracket.crateId) &&
								context.tuning.crates.Crates.ContainsKey(bracket.crateId))
						{
							reward.rewards = new GrantedRewards();
							RewardFunctions.GrantOpenCrate(gs, context, bracket.crateId, ref reward.rewards);
						}


						rewards.Add(reward);
					}
				}

				foreach (var reward in rewards)
				{
					gs.WeeklyTournament.tournaments.Remove(reward.tournamentId);
				}

				return rewards;

			}
		}

        public class AdvanceTutorialStep : Command
        {
			public AdvanceTutorialStep()
            {
            }

            /// <summary>
            /// Advances the tutorial by one step, and sets the completion flag when the step
            /// reaches Complete.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {
				TutorialStateData tutorial = gs.Tutorial;
				tutorial.Step = tutorial.Step + 1;
				if(gs.Tutorial.Step == TutorialStep.Complete) {
					gs.Tutorial.isComplete = true;
                }
            }
        }

        public class SetTutorialSequenceLastKeyStep : Command
        {
			public SetTutorialSequenceLastKeyStep()
            {
            }

            /// <summary>
            /// Steps backward until the current step is marked KeyStep in tuning. A step that is
            /// already a key step is kept. For example, standing at 5 with 3 as the nearest key
            /// step moves through 4 to 3. Every step visited needs a StepData entry.
            /// </summary>
            internal override void Execute(GameStateData gs, CommandContext context)
            {

                bool isKeyStep = false;
                while (!isKeyStep)
                {
					if (context.tuning.tutorial.Steps.StepData[gs.Tutorial.Step.ToString()].KeyStep)
                    {
                        isKeyStep = true;
						return;
                    }
                    gs.Tutorial.Step = gs.Tutorial.Step - 1;
                }
            }
        }

        public class MarkStorySequenceViewed : Command
        {
			private string _storySequence;

            public MarkStorySequenceViewed(string storySequence)
            {
				_storySequence = storySequence;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Appends the sequence name to the viewed collection. No check is made for an
                // existing entry here.
                gs.Tutorial.viewedStorySequences.Add(_storySequence);
            }
        }

        public class SetQueuedSagaMapStorySequence : Command
        {
			private string _storySequence;

            public SetQueuedSagaMapStorySequence(string storySequence)
            {
				_storySequence = storySequence;
            }

            internal override void Execute(GameStateData gs, CommandContext context)
            {
                // Overwrites any previously queued sequence with this one.
                gs.Tutorial.queuedSagaMapStorySequence = _storySequence;
            }
        }









    }
}
