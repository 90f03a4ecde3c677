/*
 * Runs one puzzle session. Show opens the screen and loads the level into the board, and StartGame
 * resets the goal UI, patient and doctors before the board starts; outside debug flow it also
 * sends the start command and analytics. While the game runs, OnUpdate passes input to the board,
 * either as normal play or as the active doctor's booster. Heals and charges come in from the
 * board and go to the patient and to doctors keyed by candy color, and each heal re-checks the end
 * conditions. EndGame freezes play, reports the result and picks which result presentation
 * follows, while the gameStarted and gameFinished flags gate most public calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Archon.SwissArmyLib.Coroutines;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameServer;
using static GameServer.CommandApi;
using MenuSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

public class MatchGameScreen : GameMenu<MatchGameScreen>
{
	[HideInInspector]
	public int LevelNum
	{
		get
		{
			return levelNum;
		}
	}

	/// <summary>
	/// Mirrors gameBoard.currentLimit as of the last UpdateMoveCount call; EndGame sends this value
	/// with the EndPuzzle command.
	/// </summary>
	public int MovesLeftCount { get; private set; }

	public Patient Patient
	{
		get
		{
			return _patient;
		}
	}

	/// <summary>
	/// Filled by SpawnDoctors with one doctor per deck color, so colors without a doctor are
	/// absent; ChargeDoctor checks for that, while the HealPatient and GetHealAmount overloads
	/// index it directly.
	/// </summary>
	private Dictionary<CandyColor, Doctor> _doctorsByCandyColors = new Dictionary<CandyColor, Doctor>();
	public Dictionary<CandyColor, Doctor> DoctorsByCandyColors
	{
		get
		{
			return _doctorsByCandyColors;
		}
	}

	/// <summary>
	/// Rebuilt from Tuning.game.skillsConfig on each SpawnDoctors; OnUpdate and EnableBoosterMode
	/// index it by the triggering doctor's skill type.
	/// </summary>
	public Dictionary<BoosterType, Skill.Config> _skillConfigsBySkillTypes = new Dictionary<BoosterType, Skill.Config>();

	public override Canvas GetCanvas()
	{
		return uiCanvas;
	}

	public GameBoard gameBoard;
	public Level level;
	public FxPool fxPool;
	public GameObject statsPool;

	private int levelNum;

	/// <summary>
	/// The board's object pools are created once with the singleton, before any level is loaded.
	/// </summary>
	public override void InitializeSingleton()
	{
		base.InitializeSingleton();

		gameBoard.InitializeObjectPools();
	}

	protected override void OnEditorOpenAsRoot()
	{
		base.OnEditorOpenAsRoot();
	}

	protected override void OnFirstOpen()
	{
		base.OnFirstOpen();
	}

	protected override void OnRefresh()
	{
		base.OnRefresh();
	}

	protected override void OnOpen()
	{
		base.OnOpen();

		// Range with int bounds excludes the upper bound, so the gameplay music variant is 0, 1 or
		// 2.
		int rand = UnityEngine.Random.Range(0, 3);
		Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter("GameStates", 1);
		Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter("Gameplay", rand);
	}

	protected override void OnClose()
	{
		base.OnClose();

		Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter("GameStates", 0);
	}

	/// <summary>
	/// Order matters: the screen opens first, the level number is stored so later reads (patient
	/// id, rewards, level text) see it, the board loads the level, and its Level object is cached
	/// before StartGame builds the UI from it.
	/// </summary>
	public void Show(int levelNum, bool debugFlow = false)
	{
		MatchGameScreen.Open();

		this.levelNum = levelNum;
		this.debugFlow = debugFlow;

		gameBoard.LoadLevel(levelNum);

		level = MenuSystem.Menu<MatchGameScreen>.Instance.gameBoard.level;

		StartGame();
	}

	public bool gameStarted;
	public bool gameFinished;

	/// <summary>
	/// With no game running only the end check runs, and only once the game has finished. During
	/// play input goes to the board's normal handler, or in booster mode to the handler for the
	/// triggering doctor's skill type, with Direct heals also passing the configured skill value.
	/// </summary>
	public override void OnUpdate()
	{
		if (!gameStarted || gameFinished)
		{
			if (gameFinished)
			{
				gameBoard.CheckGameEndEarlyOut();
			}

			return;
		}

		if (boosterMode)
		{
			BoosterType type = _doctorTriggeringSkill.Skill.SkillType;

			if (type == BoosterType.Switch)
			{
				gameBoard.HandleSwitchBoosterInput(_doctorTriggeringSkill);
			}
			else if (type == BoosterType.Direct)
			{
				gameBoard.HandleDirectHealInput(_doctorTriggeringSkill, _skillConfigsBySkillTypes[type].value);
			}
			else
			{
				gameBoard.HandleBoosterInput(_doctorTriggeringSkill);
			}
		}
		else
		{
			gameBoard.HandleInput();
		}
	}

	public override void OnBackPressed()
	{
		OnPauseButton();
	}

	/// <summary>
	/// Goal slots are filled in order: with 2 goals and 4 slots, slots 0 and 1 show goals 0 and 1
	/// and slots 2 and 3 are hidden. Hidden slots are then skipped by GetGoalUI and
	/// UpdateAllGoalUI, which only look at active components.
	/// </summary>
	private void ResetGameUI()
	{
		int numGoals = level.goals.Count();

		for (int i = 0; i < _goalUIComponents.Length; i++)
		{
			if (i < numGoals)
			{
				_goalUIComponents[i].SetVisible(true);
				_goalUIComponents[i].ResetGoalUI(level.goals[i]);
			}
			else
			{
				_goalUIComponents[i].SetVisible(false);
			}
		}

		UpdateGameUI();

		_levelText.SetText(string.Format("Episode {0}", MenuSystem.Menu<MatchGameScreen>.Instance.levelNum.ToString()));

		EnablePauseButton(true);
	}

	public void UpdateGameUI()
	{
		UpdateMoveCount();
		UpdateAllGoalUI();
	}

	/// <summary>
	/// Returns the first active slot whose goal collects candies of this color, or null when no
	/// shown goal tracks it.
	/// </summary>
	public GoalUI GetGoalUI(CandyColor color)
	{
		foreach (GoalUI goalUI in _goalUIComponents)
		{
			if (goalUI.isActiveAndEnabled)
			{
				if (goalUI.Goal is CollectCandyGoal && ((CollectCandyGoal)goalUI.Goal).candyType == color)
				{
					return goalUI;
				}
			}
		}

		return null;
	}

	public GoalUI GetGoalUI(ElementType type)
	{
		foreach (GoalUI goalUI in _goalUIComponents)
		{
			if (goalUI.isActiveAndEnabled)
			{
				if (goalUI.Goal is CollectElementGoal && ((CollectElementGoal)goalUI.Goal).elementType == type)
				{
					return goalUI;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// A DestroyAllChocolateGoal slot also answers for SpecialBlockType.Chocolate, so chocolate
	/// blocks feed that goal as well.
	/// </summary>
	public GoalUI GetGoalUI(SpecialBlockType type)
	{
		foreach (GoalUI goalUI in _goalUIComponents)
		{
			if (goalUI.isActiveAndEnabled)
			{
				if (goalUI.Goal is CollectSpecialBlockGoal)
				{
					if (((CollectSpecialBlockGoal)goalUI.Goal).specialBlockType == type)
					{
						return goalUI;
					}
				}
				else if (goalUI.Goal is DestroyAllChocolateGoal)
				{
					if (SpecialBlockType.Chocolate == type)
					{
						return goalUI;
					}
				}
			}
		}

		return null;
	}

	public GoalUI GetGoalUI(CollectableType type)
	{
		foreach (GoalUI goalUI in _goalUIComponents)
		{
			if (goalUI.isActiveAndEnabled)
			{
				if (goalUI.Goal is CollectCollectableGoal && ((CollectCollectableGoal)goalUI.Goal).collectableType == type)
				{
					return goalUI;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Each active slot redraws itself from the board's current game state.
	/// </summary>
	public void UpdateAllGoalUI()
	{
		foreach (GoalUI goalUI in _goalUIComponents)
		{
			if (goalUI.isActiveAndEnabled)
			{
				goalUI.UpdateGoalUI(gameBoard.gameState);
			}
		}
	}


	public void UpdateMoveCount()
	{
		MovesLeftCount = gameBoard.currentLimit;
		_moveCountText.SetText(MovesLeftCount.ToString());
	}

	/// <summary>
	/// The patient's progress is reset for the new level. When the level has no patient id, one is
	/// built from the level number modulo 6 and written back into the level data; level 7 gives
	/// male_patient_001. The loader returns the model's animator into the patient's field.
	/// </summary>
	private void SpawnPatients()
	{
		_patient = _patientPanel.GetComponentInChildren<Patient>();
		_patient.LoadPatientData(gameBoard.level.score, this);
		_patient.ResetProgress();
		if (gameBoard.level.patientId == null)
		{
			gameBoard.level.patientId = "male_patient_00" + (levelNum % 6);
		}
		_patientModelLoader.LoadPatientModel(gameBoard.level.patientId, out _patient._modelAnimator);
		ResetHealthBarHighlight();
	}

	/// <summary>
	/// Draws values 0 through 5, skipping CandyColor.Null and colors already picked, until the list
	/// holds number distinct colors.
	/// </summary>
	private List<CandyColor> RandomizeCandyColorList(int number)
	{
		List<CandyColor> colorList = new List<CandyColor>();
		while (colorList.Count < number)
		{
			CandyColor randomColor = (CandyColor)UnityEngine.Random.Range(0, 6);
			if (randomColor != CandyColor.Null && !colorList.Contains(randomColor))
			{
				colorList.Add(randomColor);
			}
		}
		return colorList;
	}

	/// <summary>
	/// Skill configs are rebuilt on every call; Dictionary.Add throws on a repeated skill type, and
	/// likewise on two deck doctors of one color. Doctor slots past the deck size have both their
	/// component and model deactivated.
	/// </summary>
	private void SpawnDoctors()
	{
		_skillConfigsBySkillTypes.Clear();
		foreach (Skill.Config config in Tuning.game.skillsConfig)
		{
			_skillConfigsBySkillTypes.Add(config.skillType, config);
		}

		_doctorsByCandyColors.Clear();

		// Inactive children are included so slots hidden for an earlier level can be used again;
		// slot i pairs with _doctorModels[i] and the i-th deck doctor.
		Doctor[] doctors = _doctorPanel.GetComponentsInChildren<Doctor>(true);
		List<string> deckDoctorlist = gamestate.Doctors.ActiveDeckDoctors();

		// Centers the deck doctors in a row 1.1 units apart: with 3 doctors xpos starts at 0.55 -
		// 1.65 = -1.1, giving positions -1.1, 0 and 1.1.
		float xpos = 0.55f - deckDoctorlist.Count * 1.1f / 2;

		for (int docIndex = 0; docIndex < doctors.Length; docIndex++)
		{
			if (docIndex < deckDoctorlist.Count)
			{
				string doctorId = deckDoctorlist[docIndex];
				GameServer.DoctorsTuningData.DoctorDef doctorTuningDef = GameServerManager.Tuning.doctors.Doctors[doctorId];
				GameObject doctorModel = _doctorModels[docIndex];

				doctorModel.transform.localPosition = new Vector3(xpos, 0, 0);
				xpos = xpos + 1.1f;

				doctors[docIndex].Initialize(doctorId, CreateDoctorModel(doctorModel, doctorId));
				_doctorsByCandyColors.Add(doctorTuningDef.Color, doctors[docIndex]);
				_doctorModels[docIndex].SetActive(true);
				doctors[docIndex].gameObject.SetActive(true);
			}
			else
			{
				_doctorModels[docIndex].SetActive(false);
				doctors[docIndex].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Existing children are destroyed before the prefab at Resources/Doctors/&lt;doctorId&gt; is
	/// instantiated; Unity defers Destroy to the end of the frame, so childCount stays fixed during
	/// the loop. The prefab is parented with worldPositionStays false so it takes the slot's local
	/// placement.
	/// </summary>
	public GameObject CreateDoctorModel(GameObject model, string doctorId)
	{
		if (model.transform.childCount > 0)
		{
			for (int childindex = 0; childindex < model.transform.childCount; childindex++)
			{
				UnityEngine.Object.Destroy(model.transform.GetChild(childindex).gameObject);
			}
		}

		return UnityEngine.Object.Instantiate(Resources.Load("Doctors/" + doctorId), model.transform, false) as GameObject;
	}

	public int GetCurrentMove()
	{
		return gameBoard.currentLimit;
	}

	/// <summary>
	/// Ignored outside a running game, so skills cannot fire before start or after the end.
	/// </summary>
	public void TriggerSkill(Doctor doctor)
	{
		if (!gameStarted || gameFinished)
		{
			return;
		}

		doctor.OnSkillTriggered();
	}

	/// <summary>
	/// Charges for colors with no doctor in the deck are dropped, so the board may report every
	/// matched color without checking the deck.
	/// </summary>
	public void ChargeDoctor(CandyColor color, int energy)
	{
		if (!gameStarted || gameFinished)
		{
			return;
		}

		if (!_doctorsByCandyColors.ContainsKey(color))
		{
			return;
		}

		_doctorsByCandyColors[color].ChargeSkill(energy);
	}

	/// <summary>
	/// Same guards as ChargeDoctor, but only previews the pending charge without applying it.
	/// </summary>
	public void ChargeDoctorPreview(CandyColor color, int energy)
	{
		if (!gameStarted || gameFinished)
		{
			return;
		}

		if (!_doctorsByCandyColors.ContainsKey(color))
		{
			return;
		}

		_doctorsByCandyColors[color].ChargeSkillPreview(energy);
	}

	public void PreviewHealPatient(int health)
	{
		if (!gameStarted || gameFinished)
		{
			return;
		}

		_patient.OnPreviewHealed(health);
	}

	/// <summary>
	/// Applies a raw amount, then re-checks for a win or loss, since this heal may fill the
	/// patient's health.
	/// </summary>
	public void HealPatient(int health)
	{
		if (!gameStarted || gameFinished)
		{
			return;
		}

		_patient.OnHealed(health);
		CheckEndGame();
		_gameplayDebugLog.AddLog(string.Format("Patient Healed, Health +{0}", health), Color.green);
	}

	/// <summary>
	/// Returns 0 outside a running game; during play the color must have a deck doctor, or the
	/// dictionary indexer throws KeyNotFoundException.
	/// </summary>
	public int GetHealAmount(CandyColor color)
	{
		if (gameStarted && !gameFinished)
		{
			return _doctorsByCandyColors[color].GetHealHealthWithDefaultMultiplier();
		}

		return 0;
	}

	/// <summary>
	/// The doctor applies its own heal amount to the patient; the logged amount is read back from
	/// the doctor afterwards.
	/// </summary>
	public void HealPatient(CandyColor color)
	{
		if (gameStarted && !gameFinished)
		{
			_doctorsByCandyColors[color].HealPatient(_patient);
			CheckEndGame();
			_gameplayDebugLog.AddLog(string.Format("Patient Healed, Health +{0}", _doctorsByCandyColors[color].GetHealHealth()), Color.green);
		}
	}

	public void HealPatient(CandyColor color, int healingMultiplier)
	{
		if (gameStarted && !gameFinished)
		{
			_doctorsByCandyColors[color].HealPatient(_patient, healingMultiplier);
			CheckEndGame();
			_gameplayDebugLog.AddLog(string.Format("Patient Healed, Health +{0}", _doctorsByCandyColors[color].GetHealHealth()), Color.green);
		}
	}

	/// <summary>
	/// The flags are set only after the patient and doctors exist, so guarded calls made during
	/// setup are ignored. Outside debug flow the tutorial is bound to the board and the StartPuzzle
	/// command and analytics event are sent.
	/// </summary>
	public void StartGame()
	{
		_gameplayDebugLog.Reset();

		ResetGameUI();

		SpawnPatients();

		SpawnDoctors();

		gameStarted = true;
		gameFinished = false;

		gameBoard.StartGame();

		if (!debugFlow)
		{
			_tutorialView.Init(gameBoard);
			gamestate.ExecuteCommand(new StartPuzzle(levelNum));
			Analytics.startPuzzle();
		}
	}

	/// <summary>
	/// gameFinished is set first so the guarded methods ignore later heals and charges. Outside
	/// debug flow the collection rewards and moves left go out with EndPuzzle, whose return value
	/// records whether the next level was unlocked. A normal win plays the win presentation, a
	/// debug win or an abandon opens the results at once, and a loss opens them after
	/// EndGamePopupDelay; in debug flow the results always open at once.
	/// </summary>
	public void EndGame(PuzzleResult result, bool debugEnd = false)
	{
		gameFinished = true;
		gameBoard.EndGame();

		if (!debugFlow)
		{
			CurrencyDict collectionItems = GetCollectionRewards();

			bool firstWin = gamestate.ExecuteCommand(new EndPuzzle(result, collectionItems, MovesLeftCount));
			Analytics.endPuzzle();
			PuzzleMatchManager.instance.unlockedNextLevel = firstWin;
			_tutorialView.OnGameEnd(result);


			if (result == PuzzleResult.Win)
			{
				if (debugEnd)
				{
					PuzzleResultsScreen.Show();
				}
				else
				{
					BetterCoroutines.Start(StartWinPresentationAsync());
				}
			}
			else if (result == PuzzleResult.Abandon)
			{
				PuzzleResultsScreen.Show();
			}
			else
			{
				BetterCoroutines.Start(ShowPuzzleResultsScreenAsync());
			}
		}
		else
		{
			PuzzleResultsScreen.Show();
		}
	}

	/// <summary>
	/// Plays the patient's end, waits 2 seconds, then shows the win popup with OK disabled and the
	/// count of loot rewards from the puzzle result (0 when that list is null). After
	/// puzzleEndPopupScreenDuration the popup is closed from code, music moves to state 2, and the
	/// board gets a callback that opens the results screen after EndGamePopupDelay.
	/// </summary>
	private IEnumerator StartWinPresentationAsync()
	{
		_patient.EndGame();
		yield return BetterCoroutines.WaitForSeconds(2.0f);

		int gachaTokenCount = 0;
		if ((gamestate.Puzzle.GetPuzzleResultStateData().lootRewards != null))
		{
			gachaTokenCount = gamestate.Puzzle.GetPuzzleResultStateData().lootRewards.Count;
		}
		PuzzleEndPopupScreen.Show(gachaTokenCount);
		PuzzleEndPopupScreen.EnableOkButton(false);

		yield return BetterCoroutines.WaitForSeconds(Tuning.game.puzzleEndPopupScreenDuration);

		PuzzleEndPopupScreen.Instance.OnBackPressed();
		Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter("GameStates", 2);

		gameBoard.AwardSpecialCandies(() => BetterCoroutines.Start(ShowPuzzleResultsScreenAsync()));
	}

	public void AbortGame()
	{
		EndGame(PuzzleResult.Abandon);
	}

	/// <summary>
	/// Each collected type is worth its count times the config quantity, and every type but
	/// GachaToken is then scaled by the level's remaining-moves scaler and truncated. Example: 3
	/// collected with quantity 5 gives 15, and a scaler of 1.5 gives 22. Zero results are left out,
	/// and keys are the enum names.
	/// </summary>
	public CurrencyDict GetCollectionRewards()
	{
		CurrencyDict collectionItems = new CurrencyDict();

		int scaledQty = 0;
		GameServer.PuzzlesTuningData tuningData = GameServerManager.Tuning.puzzles;
		// levelNum is the key into the puzzle tuning table.
		PuzzleData levelData = tuningData.Puzzles[levelNum];

		string movesBonusId = levelData.RemainingMovesBonusId;
		RemainingMovesBonuses movesBonusData = tuningData.RemainingMovesBonuses[movesBonusId];

		float collectableScaler = movesBonusData.CollectableScaler;

		foreach (Collectable.Config config in Tuning.game.collectablesConfig)
		{
			if (gameBoard.gameState.collectedCollectables.ContainsKey(config.type))
			{
				scaledQty = gameBoard.gameState.collectedCollectables[config.type] * config.quantity;
				if (config.type != CollectableType.GachaToken)
				{
					scaledQty = (int)((float)scaledQty * collectableScaler);
				}

				if (scaledQty > 0)
				{
					collectionItems.Add(config.type.ToString(), scaledQty);
				}
			}
		}

		return collectionItems;
	}

	/// <summary>
	/// Clears both flags so input and the guarded calls stop, reloads the level data into the
	/// board, and refreshes the cached level from the board.
	/// </summary>
	public void RestartGame()
	{
		gameStarted = false;
		gameFinished = false;

		gameBoard.ResetLevelData(levelNum);
		level = gameBoard.level;
	}

	private void ResetHealthBarHighlight()
	{
	}

	/// <summary>
	/// Nothing is decided while the screen is inactive, after the game has finished, or while the
	/// board is changing state or its candies fly; the last candy's heal or the settled board re-checks.
	/// </summary>
	public void CheckEndGame()
	{
		if (!isActiveAndEnabled)
			return;

		if (gameFinished)
			return;

		if (gameBoard.StateTransitioning)
			return;

		// A win needs every goal complete and the patient at full health. If the goals are
		// complete but health is not full, the health bar switches to its FinalGoal highlight;
		// resetting the other trigger first keeps an older pending trigger from firing afterwards.
		bool isGameWin = false;

		bool isPatientFullHealth = _patient.IsFullHealth();
		bool isAllGoalsComplete = AreGoalComplete();

		if (isAllGoalsComplete)
		{
			if (isPatientFullHealth)
			{
				isGameWin = true;
				_healthBarAnimator.ResetTrigger("FinalGoal");
				_healthBarAnimator.SetTrigger("Idle");
			}
			else
			{
				_healthBarAnimator.ResetTrigger("TutorialHighlight");
				_healthBarAnimator.SetTrigger("FinalGoal");
			}
		}

		// A loss comes from currentLimit reaching 0, or from more consecutive shuffles than
		// maxConsecutiveReshuffleCount, e.g. 4 shuffles when the maximum is 3. Booster mode is
		// turned off before EndGame so both the overlay and the board leave booster input.
		if (isGameWin)
		{
			if (level.limitType == LimitType.Moves && level.awardSpecialCandies && gameBoard.currentLimit > 0)
			{
				DisableBoosterMode();
				EndGame(PuzzleResult.Win);
				return;
			}
			else
			{
				DisableBoosterMode();
				EndGame(PuzzleResult.Win);
				return;
			}
		}
		else if (gameBoard.currentLimit == 0
			|| gameBoard.ConsecutiveShuffleCount > Tuning.game.maxConsecutiveReshuffleCount)
		{
			DisableBoosterMode();
			EndGame(PuzzleResult.Loss);
		}
	}

	/// <summary>
	/// Returns true for an empty goal list, since then no goal can fail the check.
	/// </summary>
	private bool AreGoalComplete()
	{
		foreach (Goal goal in level.goals)
		{
			if (!goal.IsComplete(gameBoard.gameState))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Opens the results screen after GameplayConstants.EndGamePopupDelay seconds.
	/// </summary>
	private IEnumerator ShowPuzzleResultsScreenAsync()
	{
		yield return BetterCoroutines.WaitForSeconds(GameplayConstants.EndGamePopupDelay);
		PuzzleResultsScreen.Show();
	}

	private IEnumerator OpenWinPopupAsync()
	{
		yield return BetterCoroutines.WaitForSeconds(GameplayConstants.EndGamePopupDelay);
		OpenWinPopup();
	}

	private IEnumerator OpenLossPopupAsync()
	{
		yield return BetterCoroutines.WaitForSeconds(GameplayConstants.EndGamePopupDelay);
		OpenLossPopup();
	}

	/// <summary>
	/// Closing the popup runs OnBackPressed, which opens the pause menu only while the pause button
	/// is shown.
	/// </summary>
	public void OpenWinPopup()
	{
		GenericPopupScreen.SetOnCloseAction(OnBackPressed);
		GenericPopupScreen.Show("Win", "Congrats");
	}

	private void OpenNoMovesOrTimePopup()
	{
		string title = level.limitType == LimitType.Moves ? "Out of Moves" : "Out of Time";
		GenericPopupScreen.SetOnCloseAction(OnBackPressed);
		GenericPopupScreen.Show(title, "Do better!");
	}

	public void OpenLossPopup()
	{
		GenericPopupScreen.SetOnCloseAction(OnBackPressed);
		GenericPopupScreen.Show("Loss", "Try again!");
	}

	/// <summary>
	/// Clearing gameFinished lets OnUpdate route input again and the guarded calls act; gameStarted
	/// is left as it was.
	/// </summary>
	public void Continue()
	{
		gameFinished = false;
		gameBoard.Continue();
	}

	/// <summary>
	/// Returns false once the game has ended; otherwise a pooled compliment text is reparented
	/// under the canvas with worldPositionStays false and given its type.
	/// </summary>
	public bool ShowComplimentText(ComplimentType type)
	{
		if (gameFinished)
		{
			return false;
		}
		GameObject compText = fxPool.complimentTextPool.GetObject();
		compText.transform.SetParent(canvas.transform, false);
		compText.GetComponent<ComplimentText>().SetComplimentType(type);
		return true;
	}

	private bool boosterMode = false;

	/// <summary>
	/// Ignored while the board refuses input. Direct skills show no overlay, and other skills show
	/// their description and instruction image. In both cases the board receives the skill config
	/// and a SkillActivatedEvent is raised.
	/// </summary>
	public void EnableBoosterMode(Doctor doctor)
	{
		if (gameBoard.CanHandleInput == false)
			return;
		boosterMode = true;
		_doctorTriggeringSkill = doctor;
		BoosterType type = _doctorTriggeringSkill.Skill.SkillType;

		if (type != BoosterType.Direct)
		{
			ingameBoosterText.text = _skillConfigsBySkillTypes[type].description;
			ingameBoosterSkillImage.sprite = _skillConfigsBySkillTypes[type].instructImage;

			FadeInInGameBoosterOverlay();
		}

		gameBoard.OnBoosterModeEnabled(_skillConfigsBySkillTypes[type]);

		EventManager.Raise(new SkillActivatedEvent());
	}

	/// <summary>
	/// With doFade false the overlay is left untouched; only the mode flag and the board's booster
	/// state are reset.
	/// </summary>
	public void DisableBoosterMode(bool doFade = true)
	{
		boosterMode = false;
		if (doFade)
		{
			FadeOutInGameBoosterOverlay();
		}
		gameBoard.OnBoosterModeDisabled();
	}

	[SerializeField] private Image ingameBoosterPanel;
	public GameObject ingameBoosterPanelSkillInfo;
	public GameObject ingameBoosterPanelCancelButton;
	[SerializeField] private Image ingameBoosterSkillImage;
	[SerializeField] private TextMeshProUGUI ingameBoosterText;
	private int ingameBoosterBgTweenId = 0;
	private Doctor _doctorTriggeringSkill;
	[SerializeField] private Canvas uiCanvas;
	private GameObject backgroundTiles;

	[SerializeField]
	private MatchGameScreenTutorialView _tutorialView;

	[SerializeField] private GameObject _patientPanel;
	[SerializeField] private GameObject _doctorPanel;

	[SerializeField] private GameplayDebugLog _gameplayDebugLog;

	[SerializeField] private PatientModelLoader _patientModelLoader;
	[SerializeField] private GameObject[] _doctorModels;
	private Patient _patient;
	private Newtonsoft.Json.JsonSerializer jsonReader;
	[HideInInspector]
	public bool debugFlow = false;

	/// <summary>
	/// Skipped in screenshot mode. The CanvasGroup becomes fully visible at once while the image
	/// fades to 0.9 alpha over 0.4 seconds, and the overlay blocks raycasts only after that fade
	/// completes.
	/// </summary>
	private void FadeInInGameBoosterOverlay()
	{
		if (Singleton<MenuManager>.Instance.DebugScreenShotMode == true)
			return;

		CanvasGroup cg = ingameBoosterPanel.GetComponent<CanvasGroup>();
		cg.alpha = 1;

		ingameBoosterPanel.DOFade(0.9f, 0.4f)
		.OnComplete(() =>
		{
			cg.blocksRaycasts = true;
		});
	}

	/// <summary>
	/// The CanvasGroup alpha follows the image alpha on each tween update so the whole overlay
	/// fades together, and raycast blocking ends only when the fade is done; unlike the fade-in,
	/// this also runs in screenshot mode.
	/// </summary>
	private void FadeOutInGameBoosterOverlay()
	{
		CanvasGroup cg = ingameBoosterPanel.GetComponent<CanvasGroup>();
		ingameBoosterPanel.DOFade(0, 0.4f)
		.OnUpdate(() =>
		{
			cg.alpha = ingameBoosterPanel.color.a;
		})
		.OnComplete(() =>
		{
			cg.blocksRaycasts = false;
		});
	}

	[SerializeField] private GameObject _pauseButton;
	[SerializeField] private TextMeshProUGUI _moveCountText;
	[SerializeField] private GoalUI[] _goalUIComponents;
	[SerializeField] private Animator _healthBarAnimator;
	[SerializeField] private Transform _healthBarTransform;
	[SerializeField] private TextMeshProUGUI _levelText;

	/// <summary>
	/// Returns the health bar's world position as the end point for collected gems.
	/// </summary>
	public Vector3 GetCollectGemEndPosition()
	{
		return _healthBarTransform.position;
	}

	public void AddLog(string text, Color color)
	{
		_gameplayDebugLog.AddLog(text, color);
	}

	public void EnablePauseButton(bool enable)
	{
		_pauseButton.SetActive(enable);
	}

	/// <summary>
	/// A hidden pause button also makes the back key do nothing, since OnBackPressed routes here.
	/// </summary>
	public void OnPauseButton()
	{
		if (_pauseButton.activeInHierarchy)
		{
			SettingsScreen.ShowAsPauseMenu();
		}
	}

	#region Debug Buttons
	/// <summary>
	/// Debug ends pass debugEnd, so a debug win skips the win presentation and opens the results at
	/// once.
	/// </summary>
	public void OnDebugWinButton()
	{
		EndGame(PuzzleResult.Win, debugEnd: true);
	}

	public void OnDebugLossButton()
	{
		EndGame(PuzzleResult.Loss, debugEnd: true);
	}

	public void OnDebugShuffleLevelButton()
	{
		gameBoard.DebugShuffleLevel();
	}
	#endregion
}
