/*
 * Keeps saved game state for two player slots, each with its own command system, and exposes them
 * through GameStateApi objects built on first request. Awake sets up the single instance, the file
 * paths and the JSON serializers. InitGameServer then loads tuning, merges in the card data from
 * Tuning.cards, and loads or creates each slot's state. Commands pass from the static
 * ExecuteCommand helpers into that slot's API, which also logs them to Analytics. Both slots are
 * written back as JSON when the app loses focus or pauses. Defining USE_LOGGER here keeps this
 * file's MyLogger.Log calls, which depend on that symbol.
 */
#define USE_LOGGER

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using dortelor.tech;
using Newtonsoft.Json;
using UnityEngine;
using GameServer;

public class GameServerManager : MonoBehaviour {
    public const int NUM_PLAYERS = 2;

    private GameStateData[] gs = new GameStateData[NUM_PLAYERS];
    private CommandSystem[] commandSystem = new CommandSystem[NUM_PLAYERS];

    // Interfaces
    public GameStateApi GetGameStateApi(int playerIndex = 0)
    {
		// The API captures gs and commandSystem as they are when it is first created, and it is
		// then cached. It should therefore first be requested after InitGameServer has filled both
		// slots.
		if (serverApis[playerIndex] == null)
		{
			serverApis[playerIndex] = new GameStateApi(playerIndex, gs[playerIndex], commandSystem[playerIndex], tuning);
		}
		return serverApis[playerIndex];
    }

    public GameStateData GetGameState(int playerIndex)
    {
        return gs[playerIndex];
    }

	private GameServer.TuningData tuning;

	private GameServerManager.GameStateApi[] serverApis = new GameServerManager.GameStateApi[NUM_PLAYERS];

	public static void ExecuteCommand(int playerIndex, GameServer.Command command)
	{
		// Uses the cached API directly, so GetGameStateApi must already have been called for this
		// slot; until then serverApis holds null.
		instance.serverApis[playerIndex].ExecuteCommand(command);
	}
	public static TRESULT ExecuteCommand<TRESULT>(int playerIndex, GameServer.ResultCommand<TRESULT> command) where TRESULT : new()
	{
		return instance.serverApis[playerIndex].ExecuteCommand<TRESULT>(command);
	}

	public static bool IsReady
	{
		get
		{
			// True once InitGameServer has loaded tuning; false before that, or when no instance
			// exists.
			return instance != null && instance.tuning != null;
		}
	}

    public static GameServerManager Instance
    {
        get { return instance; }
    }

	public static TuningData Tuning
	{
		get
		{
			// Reads through the static instance, so it throws a NullReferenceException if accessed
			// before any manager has woken.
			return instance.tuning;
		}
	}

	private static GameServerManager instance;

	private bool paused = false;

    private string[] gamestatePath = new string[NUM_PLAYERS];

    private string tuningPath;
	private string serverDocPath;

	private Newtonsoft.Json.JsonSerializer jsonReader;
	private Newtonsoft.Json.JsonSerializer jsonWriter;

    private void Awake()
    {

        // A second copy destroys its own object and returns before touching any shared state, so
        // only the first manager survives scene loads.
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

		MyLogger.Log(">>> GameServerManager AWAKE");

		MyLogger.Log(String.Format(">>> Application.streamingAssetsPath {0}", Application.streamingAssetsPath));
		MyLogger.Log(String.Format(">>> Application.persistentDataPath {0}", Application.persistentDataPath));

		jsonReader = Newtonsoft.Json.JsonSerializer.Create(GameServer.SerializerSettings.ReaderSettings);
		jsonWriter = Newtonsoft.Json.JsonSerializer.Create(GameServer.SerializerSettings.WriterSettings);

		// Tuning is read from the shipped streaming-assets folder. Saves and exported tuning go
		// under the writable persistent data path, for example server/gamestate1.json there for
		// slot 1.
		tuningPath = String.Format("{0}/server_tuning", Application.streamingAssetsPath);
		serverDocPath = String.Format("{0}/server", Application.persistentDataPath);
		gamestatePath[0] = String.Format("{0}/gamestate0.json", serverDocPath);
		gamestatePath[1] = String.Format("{0}/gamestate1.json", serverDocPath);
		serverTuningDocPath = String.Format("{0}/tuning", serverDocPath);

        MyLogger.Log(String.Format(">>> tuningPath {0}", tuningPath));
        MyLogger.Log(String.Format(">>> serverDocPath {0}", serverDocPath));
        MyLogger.Log(String.Format(">>> gamestatePath {0}", gamestatePath[0]));


		TuningLoader.tuningPath = tuningPath;

		// Create document dir for application
		if (!Directory.Exists(serverDocPath))
		{
			// Creating the save folder and its tuning subfolder here lets the StreamWriter calls
			// in Save and SaveTuning open files without a missing-directory error.
			Directory.CreateDirectory(serverDocPath);
		}

		if (!Directory.Exists(serverTuningDocPath))
		{
			Directory.CreateDirectory(serverTuningDocPath);
		}

		MyLogger.Log(">>> GameServerManager AWAKE Done");
	}

	/// <summary>
	/// Needs the command systems built by InitGameServer, since it runs CreateNewGameState through
	/// each of them.
	/// </summary>
	public void ResetData()
	{
		// Resets each player's existing state in place, so every holder of it sees the fresh one;
		// nothing is saved here.
		for (int i = 0; i < NUM_PLAYERS; ++i)
		{
			// Seed
			commandSystem[i].Execute(new GameServer.CommandApi.CreateNewGameState());
		}
	}

	public void InitGameServer()
	{
		MyLogger.Log(">>>START InitGameServer");

		tuning = TuningLoader.LoadAllTuningData();
		MergeWithUnityTuning(tuning);

		// One generator, seeded from the tick count at startup, gives each slot's command context
		// the next value in turn, so the two slots get different seeds.
		dortelor.tech.IRandom rand = new dortelor.tech.hhRandom(Environment.TickCount);
		for (int i = 0; i < NUM_PLAYERS; ++i)
		{
			bool isNewGameState = false;
			// A slot with no save file, or whose file deserializes to null, starts from an empty
			// state.
			if (File.Exists(gamestatePath[i])) 
			{ 
				using (StreamReader sr = new StreamReader(gamestatePath[i])) 
				{ 
					using(JsonTextReader reader = new JsonTextReader(sr))
					{
						gs[i] = jsonReader.Deserialize<GameServer.GameStateData>(reader);
					}
				} 
			} 

			if (gs[i] == null)
			{
				isNewGameState = true;
				gs[i] = GameServer.GameStateData.CreateEmpty();
			}

			var commandContext = GameServer.CommandContext.Create(rand.Next(), tuning);
			commandSystem[i] = new GameServer.CommandSystem(gs[i], commandContext);

		// Only fresh state is seeded with CreateNewGameState, so loaded saves keep their progress;
		// isNewGameState starts false again for each slot.
		if (isNewGameState)
			{
				commandSystem[i].Execute(new GameServer.CommandApi.CreateNewGameState());
			}
		}

        MyLogger.Log(">>>SUCCESS InitGameServer");
	}

	void MergeWithUnityTuning(GameServer.TuningData tuning)
	{
		// Replaces the server's card tables with the Unity-side card list, keeping that list's
		// order in CardsInOrder.
		List<string> all = global::Tuning.cards.GetAllCards();

		tuning.cards.Cards.Clear();
		tuning.cards.CardsInOrder.Clear();

		// Check if StarterCards is already loaded from server tuning server_tuning
		bool noServerStarterCards = false;
		// Starter cards absent from server tuning means every card becomes a starter card.
		if (tuning.cards.StarterCards == null)
		{
			noServerStarterCards = true;
			tuning.cards.StarterCards = new List<string>();
		}

		tuning.cards.CardsByPosition = new dortelor.tech.hhDictionary<string, List<string>>();
		// Rebuilds CardsByPosition for the first ten CardFieldPosition values, keyed by each
		// value's enum name from ToString.
		for (int i = 0; i < 10; ++i)
		{
			var pos = (GameServer.CardFieldPosition)i;

			tuning.cards.CardsByPosition[pos.ToString()] = global::Tuning.cards.GetCardListForPosition(pos);
		}

		for (int i = 0; i < all.Count; ++i)
		{
			// Copies each card's division, rarity, position and salary cost from Tuning.cards,
			// storing rarity and position as ints.
			var def = new GameServer.CardsTuningData.CardDef
			{
				Division = global::Tuning.cards.GetCardDivision(all[i]),
				Rarity = ((int)global::Tuning.cards.GetCardRarity(all[i])),
				Position = ((int)global::Tuning.cards.GetCardPosition(all[i])),

				SalaryCost = global::Tuning.cards.GetCardCost(all[i]),
			};

			tuning.cards.Cards.Add(all[i], def);
			tuning.cards.CardsInOrder.Add(all[i]);

			// If StarterCards was not already loaded then add all
			if (noServerStarterCards)
			{
				tuning.cards.StarterCards.Add(all[i]);
			}
		}
	}

	public void SaveTuning()
	{
		using (StreamWriter sw = new StreamWriter(String.Format("{0}/tuning.json", serverTuningDocPath))) 
		{ 
			using(JsonTextWriter writer = new JsonTextWriter(sw))
			{
				// The serializer is shared with Save<T>, so each writer sets its own formatting
				// just before serializing: compact here, indented for game states.
				jsonWriter.Formatting = Newtonsoft.Json.Formatting.None;
				jsonWriter.Serialize(writer, tuning);
			}
		} 
	}

	public void Save()
	{
		// Writes each slot to its own file, overwriting the previous save.
		for (int i = 0; i < NUM_PLAYERS; ++i)
		{
			Save(gamestatePath[i], gs[i]);
		}
	}

    /// <summary>
    /// Creates or overwrites filename with indented JSON of data.
    /// </summary>
    public void Save<T>(string filename, T data)
    {
		using (StreamWriter sw = new StreamWriter(filename)) 
		{ 
			using(JsonTextWriter writer = new JsonTextWriter(sw))
			{
				jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
				jsonWriter.Serialize(writer, data);
			}
		} 
    }

	void TestTournament()
	{
		MyLogger.Log(">>>START Test");

		// A throwaway state with the fixed seed 3245, kept separate from the live slots.
		GameServer.GameStateData gs = GameServer.GameStateData.CreateEmpty();
		GameServer.CommandContext commandContext = GameServer.CommandContext.Create(3245, tuning);
		GameServer.CommandSystem commandSystem = new CommandSystem(gs, commandContext);
		commandSystem.Execute(new GameServer.CommandApi.CreateNewGameState());

		var serverApi = new GameServerManager.GameStateApi(0, gs, commandSystem, tuning);

		commandSystem.Execute(new GameServer.CommandApi.CreateWeeklyTournament(TournamentStateData.DailyTrophyType.SpecialEdition));

		// Simulates days one through seven by passing elapsed seconds: q = 0 gives 86400 and q = 6
		// gives 604800. It logs each day's table as day:rank, team name and record.
		for (int q = 0; q < 7; ++q)
		{
			StringBuilder sb = StaticStringBuilder.Init();
			var slimLeaderboard = TournamentSim.UpdateDailyTrophy(gs, tuning, serverApi.Tournaments.GetActiveTournament(), (TimeSpan.FromDays(q+1).TotalSeconds), true);
			int i = 0;
			foreach(var e in slimLeaderboard.sortedTable)
			{
				sb.AppendLine(String.Format("{0}:{1} {2} {3}", q, i, e.team.name, e.record));
				i++;
			}
			MyLogger.Log(sb.ToString());
		}
	}

	void Test()
	{
	}

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus saves both slots.
        if (!focus)
        {
		    Save();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Saves only on the change into pause, so repeated pause callbacks do not rewrite the
            // files; a focus loss can still trigger its own save.
            if (!paused)
            {
		        Save();
            }
        }

        paused = pause;
	}

    private string serverTuningDocPath;

    /// <summary>
    /// Bundles the per-domain function objects for one slot, all built over the same state object
    /// and tuning, together with that slot's command system for running commands.
    /// </summary>
    public class GameStateApi
    {
        public GameServer.CurrencyFunctions Currency;
        public GameServer.EnergyFunctions Energy;
        public GameServer.UserFunctions User;
        public GameServer.PuzzleFunctions Puzzle;
        public GameServer.DoctorFunctions Doctors;
        public GameServer.TutorialFunctions Tutorial;
        public GameServer.CrateFunctions Crates;
        public GameServer.CardFunctions Cards;
        public GameServer.TrophyFunctions Trophies;
        public GameServer.MatchFunctions Match;
        public GameServer.LeaderboardFunctions Leaderboards;
        public GameServer.TournamentFunctions Tournaments;

        private int playerIndex;
        private GameServer.CommandSystem commandSystem;
        public GameStateApi(int playerIndex, GameStateData gs, CommandSystem commandSystem, TuningData tuning)
        {
            this.playerIndex = playerIndex;
            this.commandSystem = commandSystem;

            Currency = GameServer.CurrencyFunctions.Create(gs, tuning);
            Energy = GameServer.EnergyFunctions.Create(gs, tuning);
            User = GameServer.UserFunctions.Create(gs);
            Puzzle = GameServer.PuzzleFunctions.Create(gs, tuning);
            Doctors = GameServer.DoctorFunctions.Create(gs, tuning);
            Tutorial = GameServer.TutorialFunctions.Create(gs, tuning);
            Crates= GameServer.CrateFunctions.Create(gs, tuning);
            Cards = GameServer.CardFunctions.Create(gs, tuning);
            Trophies = GameServer.TrophyFunctions.Create(gs, tuning);
            Match = GameServer.MatchFunctions.Create(gs, tuning);
			Leaderboards = GameServer.LeaderboardFunctions.Create(gs, tuning);
			Tournaments = GameServer.TournamentFunctions.Create(gs, tuning);
        }

        public GameStateApi Opponent
        {
            // Player 0 plays the bot opponent in slot 1, and the bot's opponent is player 0.
            get { return Instance.GetGameStateApi((playerIndex + 1) % 2); }
        }

        // Commands that call AnalyticsManager.SendCustomEvent
        public void ExecuteCommand(GameServer.Command command)
        {
            // Analytics logging happens only after the command has executed.
            commandSystem.Execute(command);
	        Analytics.LogCommand(command);
        }

        public TRESULT ExecuteCommand<TRESULT>(GameServer.ResultCommand<TRESULT> command)
        {
            // The result goes to Analytics along with the command before it is returned.
            TRESULT result = commandSystem.Execute(command);
	        Analytics.LogCommand(command, result);
            return result;
        }
    }
}
