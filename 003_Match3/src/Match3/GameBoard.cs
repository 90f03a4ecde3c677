/*
 * Runs a match-three board: a level becomes a row-major grid of pooled tile objects (cell index =
 * col + row * width) with parallel overlay lists, mouse input picks swaps, and a valid move passes
 * through the Input, Match, Match_ExplodeTiles, Match_ConsumeCandies and Resolution phases back to
 * Scan and Input. Animations are queued as TilePresentation objects that a per-frame coroutine
 * starts, each adding one to numTilesPresenting. Each finished one raises
 * TilePresentationCompleteEvent, and OnTilePresentationComplete advances the phase when the count
 * is back to zero. Gravity, refills, chocolate spread, boosters, reshuffles and end-of-level
 * rewards hang off this loop, and SwapsDetector lists the moves left.
 */
using Archon.SwissArmyLib.Coroutines;

using dortelor.tech;

using System.Linq;

using UnityEngine;

using Archon.SwissArmyLib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using MenuSystem;
using DG.Tweening;

namespace Match3
{
  /// <summary>
  /// All board state lives in this one singleton. HandleInput, HandleBoosterInput,
  /// HandleSwitchBoosterInput and CheckGameEndEarlyOut read Unity's per-frame mouse state
  /// (GetMouseButtonDown/Up), so they only behave as intended when called once per frame.
  /// </summary>
  public class GameBoard : Singleton<GameBoard>
  {
    /// <summary>
    /// Holds the current phase and the Time.time at which it was entered; within this class every
    /// phase change goes through SetGameBoardState.
    /// </summary>
    [HideInInspector]
    public class GameBoardState
    {
      EGameBoardState state;
      float startTime;

      public EGameBoardState State { get { return state; } }

      /// <summary>
      /// Hidden so a state can only be created with an explicit phase and time.
      /// </summary>
      private GameBoardState() {}
      public GameBoardState( EGameBoardState newState, float time )
      {
        state = newState;
        startTime = time;
      }

      public void Set( EGameBoardState newState, float time )
      {
        state = newState;
        startTime = time;
      }

      /// <summary>
      /// Overload that compares only the phase; it does not override object.Equals, so it is picked
      /// only when an EGameBoardState is passed.
      /// </summary>
      public bool Equals( EGameBoardState testState )
      {
        return state == testState;
      }
    }

    /// <summary>
    /// The numeric order is relied on: ProcessPendingTilePresentations starts queued animations
    /// only while the state lies between Input and Resolution inclusive, so Scan, Wrap and Count
    /// never play them. Inserting a value inside that range changes which phases animate.
    /// </summary>
    [HideInInspector]
    public enum EGameBoardState
    {
      Scan = 0,
      Input,
      Match,
      Match_ExplodeTiles,
      Match_ConsumeCandies,
      Resolution,
      Wrap,
      Count
    }

    /// <summary>
    /// An animation built now and started later: Act creates the DOTween tween from the stored
    /// fields and returns it. Each completion callback is expected to raise exactly one
    /// TilePresentationCompleteEvent, because ProcessPendingTilePresentations adds one to
    /// numTilesPresenting for every presentation it starts.
    /// </summary>
    private abstract class TilePresentation
    {
      protected GameObject tile;
      protected float presentationDuration;
      protected TweenCallback completionCallback;
      protected Ease tweenEase;
      protected float startDelay;

      public abstract Tween Act();
    }

    /// <summary>
    /// Plays several moves of one tile back to back as a single DOTween sequence lasting
    /// presentationDuration in total; gravity uses it so a tile can fall, slide diagonally and fall
    /// again in one chain.
    /// </summary>
    private class ChainedTileTransition : TilePresentation
    {
      private List<TileTransition> transitions;

      public ChainedTileTransition( float duration, Ease ease = Ease.Unset, float delay = 0f )
      {
        transitions = new List<TileTransition>();
        // No callback until SetCompletionCallback is called; each later call replaces the previous
        // one, so only the last one set before Act is used.
        SetCompletionCallback( null );
        presentationDuration = duration;
        tweenEase = ease;
        startDelay = delay;
      }

      public override Tween Act()
      {
        Sequence sequence = DOTween.Sequence();
        if ( startDelay > 0f )
        {
          sequence.AppendInterval( startDelay );
        }

        if ( tweenEase != Ease.Unset )
        {
          sequence.SetEase( tweenEase );
        }

        // The callback is attached to the sequence, not to its steps, so a chain raises one
        // completion event however many steps it has.
        if ( completionCallback != null )
        {
          sequence.OnComplete( completionCallback );
        }

        // The total time is split evenly: a duration of 0.3 with three steps gives 0.1 per step,
        // so the chain takes the same time however long the path is.
        float stepDuration = presentationDuration / transitions.Count;
        foreach ( TileTransition transition in transitions )
        {
          // Steps are created with duration 0 by the three-argument TileTransition constructor;
          // this overwrite gives each its share before its tween is built.
          transition.OverrideDuration( stepDuration );
          sequence.Append( transition.Act() );
        }

        return sequence;
      }

      public void AddTransition( TileTransition transition )
      {
        transitions.Add( transition );
      }

      public void SetCompletionCallback( TweenCallback callback )
      {
        completionCallback = callback;
      }
    }

    /// <summary>
    /// Moves one tile to a world position with DOMove, applying the optional delay, ease and
    /// completion callback.
    /// </summary>
    private class TileTransition : TilePresentation
    {
      private Vector3 targetPosition;

      public TileTransition( GameObject tile, Vector3 position, float duration, TweenCallback callback = null, Ease ease = Ease.Unset, float delay = 0f )
      {
        this.tile = tile;
        targetPosition = position;
        OverrideDuration( duration );
        completionCallback = callback;
        tweenEase = ease;
        startDelay = delay;
      }

      /// <summary>
      /// Step constructor for ChainedTileTransition: no duration, callback or delay, since the
      /// chain sets the duration and owns the callback.
      /// </summary>
      public TileTransition( GameObject tile, Vector3 position, Ease ease )
      {
        this.tile = tile;
        targetPosition = position;
        OverrideDuration( 0f );
        completionCallback = null;
        tweenEase = ease;
        startDelay = 0f;
      }

      public override Tween Act()
      {
        return MoveTile();
      }

      private Tweener MoveTile()
      {
        // DOMove starts from wherever the tile is when Act runs, not from where it was when the
        // presentation was queued.
        Tweener tween = tile.transform.DOMove( targetPosition, presentationDuration );

        // Zero or negative delays are ignored, and Ease.Unset leaves DOTween's default ease in
        // place.
        if ( startDelay > 0f )
        {
          tween.SetDelay( startDelay );
        }

        if ( tweenEase != Ease.Unset )
        {
          tween.SetEase( tweenEase );
        }

        if ( completionCallback != null )
        {
          tween.OnComplete( completionCallback );
        }

        return tween;
      }

      public void OverrideDuration( float duration )
      {
        presentationDuration = duration;
      }
    }

    /// <summary>
    /// Scales one object to a target scale; CollectAndConsumeCandies uses it on the flying candy
    /// particles.
    /// </summary>
    private class TileScale : TilePresentation
    {
      private Vector3 targetScale;

      public TileScale( GameObject tile, Vector3 scale, float duration, TweenCallback callback = null, Ease ease = Ease.Unset, float delay = 0f )
      {
        this.tile = tile;
        targetScale = scale;
        presentationDuration = duration;
        completionCallback = callback;
        tweenEase = ease;
        startDelay = delay;
      }

      public override Tween Act()
      {
        return ScaleTile();
      }

      private Tweener ScaleTile()
      {
        Tweener tween = tile.transform.DOScale( targetScale, presentationDuration );

        if ( startDelay > 0f )
        {
          tween.SetDelay( startDelay );
        }

        if ( tweenEase != Ease.Unset )
        {
          tween.SetEase( tweenEase );
        }

        if ( completionCallback != null )
        {
          tween.OnComplete( completionCallback );
        }

        return tween;
      }
    }

    /// <summary>
    /// Seconds left before SuggestMatch is tried; HandleInput counts it down and
    /// ClearSuggestedMatch restarts it.
    /// </summary>
    float highlightSuggestionCountdown = 0;
    bool suggestionShown;

    /// <summary>
    /// Countdown to the reshuffle prompt, running only while needToRegenerate is true.
    /// </summary>
    float regenerateLevelCountdown = 0;
    bool needToRegenerate;

    /// <summary>
    /// Describe the move being resolved. PresentMatchExplosions and ExplodeMatches read them to
    /// place special candies, and OnTilePresentationComplete clears both after ExplodeMatches, so
    /// later cascades of the same move count as automatic matches.
    /// </summary>
    bool isPlayerMatch;
    bool isFromBooster;

    /// <summary>
    /// Matches of the current step, read by ExplodeMatches when the explode phase completes.
    /// </summary>
    private List<Match> matches = new List<Match>();
    /// <summary>
    /// For each 4+ match without a swapped tile in it: the position chosen by
    /// PresentMatchExplosions, used as an index into match.tiles there and into match.indices in
    /// ExplodeMatches, so the special candy appears where the tiles gathered. AnimateMatchedTiles
    /// clears both tables before they are filled.
    /// </summary>
    private Dictionary<Match, int> randomIndices = new Dictionary<Match, int>();
    private Dictionary<Match, GameObject> randomTiles = new Dictionary<Match, GameObject>();
    /// <summary>
    /// Queued animations; ProcessPendingTilePresentations starts and empties them on its next pass
    /// in a playable phase.
    /// </summary>
    List<TilePresentation> pendingTilePresentations = new List<TilePresentation>();

    /// <summary>
    /// Completion callback for presentations that need no other work: it only raises the event that
    /// lowers numTilesPresenting.
    /// </summary>
    TweenCallback defaultTilePresentationCompletionCallback = () =>
    {
      EventManager.Raise(new TilePresentationCompleteEvent());
    };

    /// <summary>
    /// Whether StartWrapUpPhase spreads chocolate. Cleared by the booster handlers,
    /// HandleSelectedTileTapped and ShuffleLevel, and by HandleMatches for booster moves; set by
    /// StartGame, a new press and PerformMove.
    /// </summary>
    bool expandChocolate = false;

    GameBoardState gameBoardState;

    /// <summary>
    /// Started presentations and timers not yet finished. Every increment is paired with one
    /// TilePresentationCompleteEvent, and OnTilePresentationComplete only advances the phase when
    /// it is back to zero, so an unbalanced increment stalls the board.
    /// </summary>
    int numTilesPresenting = 0;
    /// <summary>
    /// Id of the ProcessPendingTilePresentations coroutine, or null when none runs; ResetLevelData
    /// stops and restarts it.
    /// </summary>
    int? tilePresentationCoroutineId;

    /// <summary>
    /// Set by ExplodeTiles from its argument; StartResolutionPhase uses it to delay gravity by
    /// gravityStartDelay and then clears it.
    /// </summary>
    bool didAnySpecialCandyExplode = false;
    /// <summary>
    /// When true, CollectAndConsumeCandies adds a scale-up presentation to each flying candy;
    /// AnimateMatchedTiles turns it on at the first match and StartGame turns it off.
    /// </summary>
    bool candyScalingEnabled = false;

    /// <summary>
    /// Score and goal counters for the level; reset in ResetLevelData and raised as candies,
    /// collectables, blocks and overlays are collected.
    /// </summary>
    [HideInInspector]
    public GameState gameState = new GameState();

    //references
    public MatchGameScreen matchGameScreen;
    [SerializeField]
    private Camera gameCamera;
    [SerializeField]
    private TilePool tilePool;
    [SerializeField]
    private FxPool fxPool;
    [SerializeField]
    private UIPool uiPool;
    [SerializeField]
    private Transform moveCounterPosition;
    [SerializeField]
    private List<AudioClip> gameSounds;
    /// <summary>
    /// Decides whether two swapped tiles form a special combo; HandleInput checks it before
    /// ordinary swaps.
    /// </summary>
    private readonly ComboDetector comboDetector = new ComboDetector();
    [SerializeField]
    private bool boosterInvalidUseMask = false;
    [SerializeField]
    private Color boosterInvalidColor = new Color(1, 1, 1, 0.5f);

    //arrays
    List<GameObject> tiles;
    /// <summary>
    /// Lists swaps that would create a match; refreshed by DetectPossibleSwaps and emptied by
    /// RepoPossibleSwaps when the board changes.
    /// </summary>
    GameBoard.SwapsDetector swapsDetector = new GameBoard.SwapsDetector();
    [HideInInspector]
    public Level level;

    int levelNum = 0;
    private const int MAX_COLUMNS = 9;
    /// <summary>
    /// One bottom-exit marker per column, filled by ResetLevelData and null where a column has
    /// none; sized for at most MAX_COLUMNS columns.
    /// </summary>
    private GameObject[] bottomExitTiles = new GameObject[MAX_COLUMNS];
    /// <summary>
    /// Per monster part type, how many MonsterPart1 and MonsterPart2 cells the level has.
    /// </summary>
    private Dictionary<MonsterPartType, int> remainingMonsterParts = new Dictionary<MonsterPartType, int>();
    /// <summary>
    /// Per monster part type, the cell indices of its MonsterPart0 cells.
    /// </summary>
    private Dictionary<MonsterPartType, List<int>> foundMonsterParts = new Dictionary<MonsterPartType, List<int>>();
    /// <summary>
    /// Tiles that ExplodeMatches explodes after the matches before emptying the list.
    /// </summary>
    private List<GameObject> explodeMonsterPartTiles = new List<GameObject>();

    /// <summary>
    /// Overlay objects per cell, parallel to tiles: ResetLevelData adds exactly one entry to each
    /// list for every cell, null where that overlay is absent, so one cell index works in all of
    /// them.
    /// </summary>
    List<GameObject> honeys;
    List<GameObject> ices;
    List<GameObject> syrups1;
    List<GameObject> syrups2;
    List<GameObject> monsterparts0;
    List<GameObject> monsterparts1;
    List<GameObject> monsterparts2;
    /// <summary>
    /// World position of each cell centre in the same order as tiles, holes included; everything
    /// that snaps or tweens a tile to its cell reads it.
    /// </summary>
    public readonly List<Vector3> tilePositions = new List<Vector3>();

    /// <summary>
    /// Tiles currently playing the hint animation; cleared by ClearSuggestedMatch.
    /// </summary>
    readonly List<GameObject> suggestedMatch = new List<GameObject>();
    /// <summary>
    /// drag is true between press and release; selectedTile is the pressed tile until a swap, tap
    /// or booster consumes it.
    /// </summary>
    bool drag = false;
    GameObject selectedTile;
    /// <summary>
    /// Size of one cell in world units, measured from a tile sprite in ResetLevelData.
    /// </summary>
    float tileW;
    float tileH;

    /// <summary>
    /// Camera multipliers: padScaler when the screen's height/width ratio is below 1.618,
    /// phoneScaler otherwise.
    /// </summary>
    public float phoneScaler = 0.43f;
    public float padScaler = 0.6f;

    /// <summary>
    /// Vertical board offset: boardOffsetA up to a 16:9 height/width ratio, moving linearly towards
    /// boardOffsetB as the ratio rises to 2.0.
    /// </summary>
    public float boardOffsetA = -4.55f;
    public float boardOffsetB = -6f;

    /// <summary>
    /// The two tiles of the last player swap, with their cells after the swap and their colours;
    /// ExplodeMatches creates the special candy of a 4+ match at whichever of them is in the match.
    /// </summary>
    GameObject lastSelectedTile;
    int lastSelectedTileX;
    int lastSelectedTileY;
    CandyColor lastSelectedCandyColor;

    GameObject lastOtherSelectedTile;
    int lastOtherSelectedTileX;
    int lastOtherSelectedTileY;
    CandyColor lastOtherSelectedCandyColor;

    /// <summary>
    /// Loaded in LoadLevel; gives the zoom level and the score of each tile.
    /// </summary>
    GameConfiguration gameConfig;

    /// <summary>
    /// One entry per collectable that may still spawn. A spawn entry with maxCount 3 adds three;
    /// each collectable placed by the level or spawned by CreateTile removes one, so the list caps
    /// spawns for the whole level.
    /// </summary>
    readonly List<CollectableType> eligibleCollectables = new List<CollectableType>();

    /// <summary>
    /// Per collectable type, the summed spawn chance and the minimum and maximum count on the
    /// board.
    /// </summary>
    public Dictionary<CollectableType, CollectableSpawnChanceTuning>
      eligibleCollectableSpawnChanceTuning = new Dictionary<CollectableType, CollectableSpawnChanceTuning>();

    /// <summary>
    /// Per collectable type, how many are on the board now; CreateTile raises it and
    /// GetCollectablesToDestroy lowers it.
    /// </summary>
    private readonly Dictionary<CollectableType, int> collectablesOnBoard =
      new Dictionary<CollectableType, int>();

    /// <summary>
    /// spawnChance is compared with rng.NextDouble() * 99, so 10 means about a 10% chance per new
    /// tile; below minMax.x a spawn is forced, and at minMax.y spawning stops.
    /// </summary>
    public class CollectableSpawnChanceTuning
    {
      public float spawnChance;
      public Vector2Int minMax = new Vector2Int(0, 1);
    }

    /// <summary>
    /// Two tiles whose exchange makes a match. Instances come from SwapsDetector's pool and are
    /// reused after the next Detect or RepoPossibleSwaps, so they should not be kept.
    /// </summary>
    public class Swap
    {
      public GameObject tileA;
      public GameObject tileB;
    }

    /// <summary>
    /// Colour and world position of a destroyed candy, turned into a flying particle by
    /// CollectAndConsumeCandies.
    /// </summary>
    public struct Exploding
    {
      public CandyColor color;
      public Vector3 position;

      public Exploding( CandyColor color, Vector3 position )
      {
        this.color = color;
        this.position = position;
      }
    }

    /// <summary>
    /// Exploded candies waiting for CollectAndConsumeCandies, which turns them into particles and
    /// empties the list.
    /// </summary>
    List<Exploding> explosionInfoList = new List<Exploding>();

    /// <summary>
    /// A flying candy particle and its target: the doctor of its colour when doctorExists, else
    /// straight to the collect bar.
    /// </summary>
    public struct CollectingCandy
    {
      public CandyColor color;
      public GameObject particle;
      public bool doctorExists;
      public GoalUI goalUI;

      public CollectingCandy( CandyColor color, GameObject particle, bool doctorExists, GoalUI goalUI )
      {
        this.color = color;
        this.particle = particle;
        this.doctorExists = doctorExists;
        this.goalUI = goalUI;
      }

      /// <summary>
      /// Refreshes the goal display for this colour if the level has one.
      /// </summary>
      public void UpdateGoalUI( GameState gameState )
      {
        if ( goalUI != null )
        {
          goalUI.UpdateGoalUI( gameState );
        }
      }
    };

    /// <summary>
    /// Id of the timed-level countdown coroutine, null when none runs.
    /// </summary>
    int? countdownCoroutineId;

    /// <summary>
    /// Moves left on move levels, seconds left on timed levels; PerformMove clamps it at zero and
    /// the countdown stops there.
    /// </summary>
    [HideInInspector]
    public int currentLimit;
    /// <summary>
    /// True from the start of AwardSpecialCandiesAsync; HandleInput ignores new presses while it is
    /// set.
    /// </summary>
    bool currentlyAwarding;

    /// <summary>
    /// inputLocked blocks new presses until StartWrapUpPhase clears it; explodedChocolate records
    /// that a chocolate was destroyed this move, which stops ExpandChocolate.
    /// </summary>
    bool inputLocked;
    bool explodedChocolate;
    /// <summary>
    /// Cells accounted for by ShuffleLevel: empty ones at once, filled ones when their tween ends;
    /// DebugShuffleLevelAsync waits until it reaches tiles.Count.
    /// </summary>
    int shuffledTileCount;

    /// <summary>
    /// Seeded from the clock in LoadLevel and used for refills, collectable spawns, gravity side
    /// choices, shuffles and awards; hint selection and ShuffleList use UnityEngine.Random instead.
    /// </summary>
    System.Random rng;
    int rngSeed;

    readonly MatchDetector horizontalMatchDetector = new HorizontalMatchDetector();
    readonly MatchDetector verticalMatchDetector = new VerticalMatchDetector();
    /// <summary>
    /// Detectors for horizontal and vertical lines plus the aggregator that merges crossing lines;
    /// HandleMatches combines their results.
    /// </summary>
    readonly MatchAggregator matchAggregator = new MatchAggregator();

    /// <summary>
    /// Score target taken from a ReachScoreGoal in the level.
    /// </summary>
    int goalScore = -1;

    /// <summary>
    /// Base value per collectable type from the tuning configuration.
    /// </summary>
    Dictionary<CollectableType, int> collectableValues = new Dictionary<CollectableType, int>();

    /// <summary>
    /// Multiplier for currency collectables, from the puzzle's remaining-moves bonus entry.
    /// </summary>
    float collectableScaler;

    /// <summary>
    /// Time.time when EndGame ran, or -1 while the game is running.
    /// </summary>
    float gameEndTime;
    /// <summary>
    /// Early-out: active once gameEndEarlyOutDelay has passed after EndGame, triggered by the next
    /// mouse release, which makes AwardSpecialCandiesAsync stop firing specials and stop waiting
    /// for popups.
    /// </summary>
    bool gameEndEarlyOutActive = false;
    bool gameEndEarlyOutTriggered = false;

    /// <summary>
    /// Automatic matches in a row since the last player move; drives the chain sound and
    /// DisplayComplimentText.
    /// </summary>
    int consecutiveCascades = 0;

    /// <summary>
    /// Bonus currency coroutines that may still run; ResetLevelData stops them.
    /// </summary>
    List<int> bonusCurrencyCoroutinesIds = new List<int>();

    /// <summary>
    /// Candy particles from CollectAndConsumeCandies still flying; HandleInput and
    /// StateTransitioning treat the board as busy while it is above zero.
    /// </summary>
    public int collectingAndConsumingCount = 0;

    /// <summary>
    /// While true, HandleInput does nothing; ResetLevelData clears it.
    /// </summary>
    [HideInInspector]
    public bool tutorialBusy;

    /// <summary>
    /// Starts in Scan and builds the collectable value table once; Dictionary.Add throws if the
    /// configuration lists a type twice.
    /// </summary>
    protected override void OnAwake()
    {
      base.OnAwake();

      gameBoardState = new GameBoardState(EGameBoardState.Scan, Time.time);
      foreach ( Collectable.Config conf in Tuning.game.collectablesConfig )
      {
        collectableValues.Add(conf.type, conf.quantity);
      }
    }

    void Start()
    {
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
    }

    /// <summary>
    /// Initializes every ObjectPool under the tile, effect and UI pool roots; ResetLevelData later
    /// calls Reset on the same pools.
    /// </summary>
    public void InitializeObjectPools()
    {
      //initialize all pools
      var tilePools = this.tilePool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in tilePools)
      {
        pool.Initialize();
      }

      var fxPools = this.fxPool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in fxPools)
      {
        pool.Initialize();
      }

      var uiPools = this.uiPool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in uiPools)
      {
        pool.Initialize();
      }
    }

    /// <summary>
    /// Loads the configuration, seeds rng from the clock so each load plays differently, then
    /// builds the level.
    /// </summary>
    public void LoadLevel( int levelNum )
    {
      gameConfig = FileUtil.LoadJsonFileFromResources<GameConfiguration>( "game_configuration" );

      rngSeed = (int)System.DateTime.Now.Ticks;
      rng = new System.Random( rngSeed );

      ResetLevelData(levelNum);
    }

    /// <summary>
    /// Adds to the running score and refreshes all goal displays; UpdateScore(0) only refreshes.
    /// </summary>
    private void UpdateScore( int score )
    {
      gameState.score += score;

      matchGameScreen.UpdateAllGoalUI();
    }

    void StopTilePresentationCoroutine()
    {
      BetterCoroutinesUtil.AttemptStop( ref tilePresentationCoroutineId );
    }

    /// <summary>
    /// Rebuilds everything for a level: clears presentation and pool state, loads the level file,
    /// sets collectable spawn limits, creates tiles and background, places overlays and fits the
    /// camera. StartGame re-adds the completion listener removed here.
    /// </summary>
    public void ResetLevelData( int levelNum )
    {
      this.levelNum = levelNum;

      collectingAndConsumingCount = 0;
      inputLocked = false;
      tutorialBusy = false;

      // The presentation coroutine is restarted and the queue and counter zeroed, so animations of
      // a previous level can neither play nor hold the counter above zero.
      StopTilePresentationCoroutine();
      numTilesPresenting = 0;
      pendingTilePresentations.Clear();

      tilePresentationCoroutineId = BetterCoroutines.Start(ProcessPendingTilePresentations(), UpdateLoop.Update);

      // Removed here and added again in StartGame, so completion events during loading do nothing
      // and repeated loads do not register the handler twice.
      EventManager.RemoveListener<TilePresentationCompleteEvent>(OnTilePresentationComplete);

      didAnySpecialCandyExplode = false;

      explosionInfoList.Clear();

      // Levels are JSON resources named by number under Levels/; Validate runs before any field is
      // read.
      level = FileUtil.LoadJsonFileFromResources<Level>("Levels/" + levelNum);
      level.Validate();

      ClearSuggestedMatch();

      // Capacity only; the lists are filled cell by cell below.
      tiles = new List<GameObject>( level.width * level.height );

      honeys = new List<GameObject>( level.width * level.height );
      ices = new List<GameObject>( level.width * level.height );
      syrups1 = new List<GameObject>( level.width * level.height );
      syrups2 = new List<GameObject>( level.width * level.height );
      monsterparts0 = new List<GameObject>( level.width * level.height );
      monsterparts1 = new List<GameObject>( level.width * level.height );
      monsterparts2 = new List<GameObject>( level.width * level.height );

      remainingMonsterParts.Clear();
      foundMonsterParts.Clear();

      // The last ReachScoreGoal in the goal list sets goalScore.
      foreach ( var goal in level.goals )
      {
        if ( goal is ReachScoreGoal )
        {
          var reachScoreGoal = goal as ReachScoreGoal;
          goalScore = reachScoreGoal.score;
        }
      }

      eligibleCollectables.Clear();
      eligibleCollectableSpawnChanceTuning.Clear();
      collectablesOnBoard.Clear();

      // A level without spawns gets an empty list so the loop below can run.
      if ( level.collectableSpawns == null ) level.collectableSpawns = new List<CollectableSpawn>();

      foreach ( CollectableSpawn spawn in level.collectableSpawns )
      {
        CollectableType type = spawn.type;

        // One eligibility entry per allowed instance of the type.
        for ( int i = 0; i < spawn.maxCount; i++ )
        {
          eligibleCollectables.Add( type );
        }

        // The first spawn entry of a type sets min 1 and max maxCount; later entries add their
        // chance and maxCount. Entries (chance 10, max 2) and (chance 5, max 1) give chance 15,
        // min 1, max 3.
        if ( !eligibleCollectableSpawnChanceTuning.ContainsKey( type ) )
        {
          CollectableSpawnChanceTuning sct = new CollectableSpawnChanceTuning();
          sct.spawnChance = spawn.spawnChance;
          sct.minMax.x = 1;
          sct.minMax.y = spawn.maxCount;
          eligibleCollectableSpawnChanceTuning.Add( type, sct );
        }
        else
        {
          CollectableSpawnChanceTuning sct = eligibleCollectableSpawnChanceTuning[ type ];
          sct.spawnChance += spawn.spawnChance;
          sct.minMax.y += spawn.maxCount;
        }

        if ( !collectablesOnBoard.ContainsKey( type ) )
        {
          collectablesOnBoard.Add( type, 0 );
        }
      }

      // The server tuning for this level index gives the currency multiplier for collected
      // currencies.
      var puzzlesTuning = GameServerManager.Tuning.puzzles;
      var puzzle = puzzlesTuning.Puzzles[ levelNum ];
      var bonusId = puzzle.RemainingMovesBonusId;
      var bonusConfig = puzzlesTuning.RemainingMovesBonuses[ bonusId ];

      collectableScaler = bonusConfig.CollectableScaler;
      // Moves or seconds start from the level's limit.
      currentLimit = level.limit;
      currentlyAwarding = false;

      consecutiveCascades = 0;

      explodedChocolate = false;

      // gameState is reset before UpdateScore(0) so the goal displays show the fresh state.
      gameState.Reset();

      UpdateScore(0);

      // Returns all pooled tiles and effects from the previous level.
      var tilePools = this.tilePool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in tilePools)
      {
        pool.Reset();
      }

      var fxPools = this.fxPool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in fxPools)
      {
        pool.Reset();
      }

      // Bonus currency popups of the previous level are stopped before the UI pool is reset.
      foreach ( int id in bonusCurrencyCoroutinesIds )
      {
        BetterCoroutines.Stop( id );
      }

      bonusCurrencyCoroutinesIds.Clear();

      var uiPools = this.uiPool.GetComponentsInChildren<ObjectPool>();
      foreach (var pool in uiPools)
      {
        pool.Reset();
      }

      tilePositions.Clear();

      // Swaps found on the previous board go back to the pool.
      swapsDetector.RepoPossibleSwaps();

      // First pass: create each cell's tile and measure the tile size; positions set here are
      // provisional.
      for ( int row = 0; row < level.height; row++ )
      {
        for ( int col = 0; col < level.width; col++ )
        {
          var levelTile = level.tiles[col + row * level.width];
          var tile = CreateTileFromLevel(levelTile, col, row);

          if ( tile != null )
          {
            var spriteRenderer = tile.GetComponent<SpriteRenderer>();
            // Read from every created tile, so the last one's sprite size is used for the whole
            // board.
            tileW = spriteRenderer.bounds.size.x;
            tileH = spriteRenderer.bounds.size.y;

            var pos = new Vector2(col * tileW, -row * tileH);
            tile.transform.position = pos;

            // Collectables placed by the level count against the spawn limits: one eligibility
            // entry is removed and the on-board count raised.
            Collectable collectable = tile.GetComponent<Collectable>();
            if ( collectable != null )
            {
              int elIdx = eligibleCollectables.FindIndex( x => x == collectable.type );
              if ( elIdx != -1 )
              {
                eligibleCollectables.RemoveAt( elIdx );
                collectablesOnBoard[ collectable.type ]++;
              }
            }
          }

          // Null is added for empty cells so the list index stays equal to the cell index.
          tiles.Add( tile );
        }
      }


      // Distance between the first and last cell centres, used to centre the board on the origin.
      float boardW = (level.width-1) * tileW;
      float boardH = (level.height-1) * tileH;

      float heightOverWidthRatio = (float)Screen.height / (float)Screen.width;

      // Example: at a ratio of about 1.889 (17:9) the factor is 0.5, so with the default offsets
      // the board shifts by -4.55 + (-1.45 * 0.5) = -5.275. Ratios above 2.0 push beyond
      // boardOffsetB.
      float boardOffset = boardOffsetA;
      if (heightOverWidthRatio > 1.7777778f)
      {
        boardOffset = boardOffsetA + ((boardOffsetB - boardOffsetA) * ((heightOverWidthRatio - 1.7777778f) / 0.22222221f));
      }

      for (int row = 0; row < level.height; row++)
      {
        for (int col = 0; col < level.width; col++)
        {
          // Example: width 9 and tileW 1 give boardW 8, so column 0 sits at x = -4 and column 8 at
          // x = 4; rows are spread the same way around y = boardOffset.
          Vector2 v = new Vector2(col * tileW, -row * tileH);
          v.x -= boardW / 2f;
          v.y += boardH / 2f;
          v.y += boardOffset;

          GameObject obj = tiles[col + row * level.width];
          if (obj != null)
          {
            obj.transform.position = v;
          }

          tilePositions.Add(v);

          var tile = level.tiles[col + row * level.width];
          // Holes get no background. The two background colours alternate like a checkerboard:
          // cells where row + col is even are dark, odd ones light.
          if (!(tile is HoleTile))
          {
            GameObject bgTile;
            if (row % 2 == 0)
            {
              if (col % 2 == 0)
              {
                bgTile = tilePool.darkBgTilePool.GetObject();
              }
              else
              {
                bgTile = tilePool.lightBgTilePool.GetObject();
              }
            }
            else
            {
              if (col % 2 == 0)
              {
                bgTile = tilePool.lightBgTilePool.GetObject();
              }
              else
              {
                bgTile = tilePool.darkBgTilePool.GetObject();
              }
            }
            bgTile.transform.position = v;

            // Every non-hole cell also gets a border tile at the same position.
            var borderTile = tilePool.borderBgTilePool.GetObject();
            borderTile.transform.position = v;
          }
        }
      }

      // Add bottom exits, based on collectable spawns
      if (level.collectableSpawns != null && level.collectableSpawns.Count > 0)
      {
        // For each column the lowest non-hole cell, searched upward from the bottom row, gets a
        // bottom-exit marker; row 0 is not examined, so a column whose only playable cell is in
        // row 0 has none.
        for (int col = 0; col < level.width; col++)
        {
          bottomExitTiles[col] = null;

          for (int row = level.height - 1; row > 0; row--)
          {
            var tile = level.tiles[col + row * level.width];
            if (!(tile is HoleTile))
            {
              var bottomExitTile = tilePool.bottomExitTilePool.GetObject();
              bottomExitTile.transform.position = tilePositions[col + row * level.width];
              bottomExitTiles[col] = bottomExitTile;
              break;
            }
          }
        }
      }

      // Third pass: spawn overlay objects and record monster parts, adding one entry to every
      // overlay list for each cell.
      for (int row = 0; row < level.height; row++)
      {
        for (int col = 0; col < level.width; col++)
        {
          var tile = level.tiles[col + row * level.width];
          if (tile != null && tile.elementType == ElementType.Honey)
          {
            var honey = tilePool.honeyPool.GetObject();
            honey.transform.position = tilePositions[col + row * level.width];
            // Honey, syrup and monster parts draw behind the tile at order -1; ice draws in front
            // at order 1.
            honey.GetComponent<SpriteRenderer>().sortingOrder = -1;
            honeys.Add(honey);
            ices.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(null);
          }
          else if (tile != null && tile.elementType == ElementType.Ice)
          {
            var ice = tilePool.icePool.GetObject();
            ice.transform.position = tilePositions[col + row * level.width];
            ice.GetComponent<SpriteRenderer>().sortingOrder = 1;
            ices.Add(ice);
            honeys.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(null);
          }
          else if (tile != null && tile.elementType == ElementType.Syrup1)
          {
            var syrup = tilePool.syrup1Pool.GetObject();
            syrup.transform.position = tilePositions[col + row * level.width];
            syrup.GetComponent<SpriteRenderer>().sortingOrder = -1;
            ices.Add(null);
            honeys.Add(null);
            syrups1.Add(syrup);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(null);
          }
          else if (tile != null && tile.elementType == ElementType.Syrup2)
          {
            var syrup = tilePool.syrup2Pool.GetObject();
            syrup.transform.position = tilePositions[col + row * level.width];
            syrup.GetComponent<SpriteRenderer>().sortingOrder = -1;
            ices.Add(null);
            honeys.Add(null);
            syrups1.Add(null);
            syrups2.Add(syrup);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(null);
          }
          else if ( tile != null && tile.elementType == ElementType.MonsterPart0 )
          {
            var monsterPart = tilePool.monsterpart0Pool.GetObject();
            monsterPart.transform.position = tilePositions[col + row * level.width];
            monsterPart.GetComponent<SpriteRenderer>().sortingOrder = -1;
            ices.Add(null);
            honeys.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(monsterPart);
            monsterparts1.Add(null);
            monsterparts2.Add(null);

            // MonsterPart0 cells are listed by index per part type.
            if ( !foundMonsterParts.ContainsKey( tile.monsterPartType ) )
            {
              foundMonsterParts[ tile.monsterPartType ] = new List<int>();
            }
            foundMonsterParts[ tile.monsterPartType ].Add( col + row * level.width );
          }
          else if ( tile != null && tile.elementType == ElementType.MonsterPart1 )
          {
            var monsterPart = tilePool.monsterpart1Pool.GetObject();
            monsterPart.transform.position = tilePositions[col + row * level.width];
            monsterPart.GetComponent<SpriteRenderer>().sortingOrder = -1;
            ices.Add(null);
            honeys.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(monsterPart);
            monsterparts2.Add(null);

            // MonsterPart1 and MonsterPart2 cells are counted per part type.
            if ( remainingMonsterParts.ContainsKey( tile.monsterPartType ) )
            {
              remainingMonsterParts[ tile.monsterPartType ]++;
            }
            else
            {
              remainingMonsterParts[ tile.monsterPartType ] = 1;
            }
          }
          else if ( tile != null && tile.elementType == ElementType.MonsterPart2 )
          {
            var monsterPart = tilePool.monsterpart2Pool.GetObject();
            monsterPart.transform.position = tilePositions[col + row * level.width];
            monsterPart.GetComponent<SpriteRenderer>().sortingOrder = -1;
            ices.Add(null);
            honeys.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(monsterPart);

            if ( remainingMonsterParts.ContainsKey( tile.monsterPartType ) )
            {
              remainingMonsterParts[ tile.monsterPartType ]++;
            }
            else
            {
              remainingMonsterParts[ tile.monsterPartType ] = 1;
            }
          }
          else
          {
            honeys.Add(null);
            ices.Add(null);
            syrups1.Add(null);
            syrups2.Add(null);
            monsterparts0.Add(null);
            monsterparts1.Add(null);
            monsterparts2.Add(null);
          }
        }
      }

      // Camera size: boardW is reset to 8 tile widths whatever the level width, so every level
      // gets the same zoom. Example: tileW 1, zoom 1, ratio 2.0 and phoneScaler 0.43 give 8 * 1 *
      // 2.0 * 0.43 = 6.88.
      float zoomLevel = gameConfig.GetZoomLevel();

      boardW = 8f * tileW;

      float scaler = heightOverWidthRatio < 1.618f ? padScaler : phoneScaler;

      gameCamera.orthographicSize = boardW * zoomLevel * heightOverWidthRatio * scaler;
    }

    /// <summary>
    /// Changes phase and records the time; every phase change in this class goes through here.
    /// </summary>
    void SetGameBoardState( EGameBoardState newState )
    {
      gameBoardState.Set(newState, Time.time);
    }

    public bool CanHandleInput
    {
      get { return gameBoardState.State == EGameBoardState.Input; }
    }

    /// <summary>
    /// Busy while any presentation or timer is outstanding or a candy particle is still flying.
    /// </summary>
    public bool StateTransitioning
    {
      get { return numTilesPresenting != 0 || collectingAndConsumingCount > 0; }
    }

    public List<GameObject> Tiles
    {
      get { return tiles; }
    }

    public float TileHeight
    {
      get { return tileH; }
    }

    public bool CurrentlyAwarding
    {
      get { return currentlyAwarding; }
    }

    /// <summary>
    /// Reshuffles in a row without a resolved move; reset to 0 whenever a match, combo, tap or
    /// booster explosion resolves.
    /// </summary>
    public int ConsecutiveShuffleCount { get; private set; }

    /// <summary>
    /// Scan phase: refreshes the possible swaps, decides whether a reshuffle is needed and opens
    /// the board for input.
    /// </summary>
    void StartScanPhase()
    {
      SetGameBoardState(EGameBoardState.Scan);

      DetectPossibleSwaps();

      needToRegenerate = true;

      List<Swap> playableSwaps =
        new List<Swap>(swapsDetector.possibleSwaps);

      // Swaps touching an ice cell or a special block are dropped because HandleInput refuses to
      // pick up such tiles.
      playableSwaps.RemoveAll(x =>
      {
        int indxA = x.tileA.GetComponent<Tile>().x + x.tileA.GetComponent<Tile>().y * level.width;
        int indxB = x.tileB.GetComponent<Tile>().x + x.tileB.GetComponent<Tile>().y * level.width;

        return ( level.tiles[ indxA ] != null && level.tiles[ indxA ].elementType == ElementType.Ice ) ||
               ( level.tiles[ indxB ] != null && level.tiles[ indxB ].elementType == ElementType.Ice ) ||
                 x.tileA.GetComponent<SpecialBlock>() != null ||
                 x.tileB.GetComponent<SpecialBlock>() != null;
      });

      needToRegenerate = playableSwaps.Count <= 0;

      // With no ordinary swap left, a colour bomb on an overlay-free cell next to any candy still
      // counts as a move, so no reshuffle is requested.
      if ( needToRegenerate )
      {
        bool hasCandy = false;
        for ( int row = 0; row < level.height; row++ )
        {
          for ( int col = 0; col < level.width; col++ )
          {
            int index = col + row * level.width;
            GameObject go = tiles[ index ];
            if ( go != null && go.GetComponent<ColorBomb>() != null && level.tiles[ index ].elementType == ElementType.None )
            {
              GameObject leftTile1 = GetTile( col - 1, row );
              GameObject rightTile1 = GetTile( col + 1, row );
              GameObject topTile1 = GetTile( col, row - 1 );
              GameObject bottomTile1 = GetTile( col, row + 1 );

              if ( leftTile1 != null && leftTile1.GetComponent<Candy>() != null )
              {
                hasCandy = true;
                break;
              }
              else if ( rightTile1 != null && rightTile1.GetComponent<Candy>() != null )
              {
                hasCandy = true;
                break;
              }
              else if ( topTile1 != null && topTile1.GetComponent<Candy>() != null )
              {
                hasCandy = true;
                break;
              }
              else if ( bottomTile1 != null && bottomTile1.GetComponent<Candy>() != null )
              {
                hasCandy = true;
                break;
              }
            }
          }
        }
        needToRegenerate = !hasCandy;
      }

      SetGameBoardState(EGameBoardState.Input);

      // The settled board decides the end that a heal or the countdown could not decide while it
      // moved; after a reshuffle, the next reshuffle's prompt decides it.
      if ( ConsecutiveShuffleCount == 0 )
      {
        matchGameScreen.CheckEndGame();
      }
    }

    /// <summary>
    /// Match phase, entered after gravity and after a booster swap: collectables that reached the
    /// lowest cell of their column leave the board, then matches are looked for.
    /// </summary>
    void StartMatchingPhase()
    {
      SetGameBoardState(EGameBoardState.Match);

      didAnySpecialCandyExplode = false;

      // These cells are emptied in the grid right away; the objects fly to their goal display and
      // return to the pool when they arrive.
      List<Tile> tilesToDestroy = GetCollectablesToDestroy();

      if ( tilesToDestroy.Count > 0 )
      {
        float delay = 0;
        bool firstObject = true;

        foreach ( var tile in tilesToDestroy )
        {
          var particle = fxPool.collectableExplosion.GetObject();
          var pos = tile.transform.position;
          particle.transform.position = pos;

          Singleton<AudioManager>.Instance.Events.gameplaySFX.gemDestroySpecial.Play();

          CollectableType type = tile.GetComponent<Collectable>().type;
          GoalUI goalUI = matchGameScreen.GetGoalUI( type );
          // Counts the collectable, returns it to its pool and, for currency types, shows a
          // currency popup. Example: base value 10 with collectableScaler 1.5 shows 15; GachaToken
          // keeps its base value.
          Action action = () =>
            {
              gameState.AddCollectable( type );
              tile.GetComponent<PooledObject>().pool.ReturnObject( tile.gameObject );

              if ( Collectable.IsCurrency( type ) )
              {
                int value = collectableValues[ type ];
                if ( type != CollectableType.GachaToken )
                {
                  value = (int)(value * collectableScaler);
                }

                BetterCoroutines.Start( PresentBonusCurrency( pos, type.ToString(), value, 1, 1, null ) );
              }
            };

          // With a goal display the collectable flies there first, each one
          // timeBetweenGoalCollecting after the previous; only the first plays the goal punch
          // animation.
          if ( goalUI )
          {
            CollectForGoals( tile.gameObject, goalUI, action, delay, firstObject );
            firstObject = false;
            delay += Tuning.game.timeBetweenGoalCollecting;
          }
          else
          {
            action();
          }
        }
      }

      // When a collectable left, resolution is forced even without a match so gravity fills the
      // emptied cell.
      HandleMatches( isPlayerMatch, isFromBooster, ( tilesToDestroy.Count > 0 ) );
    }

    void StartResolutionPhase()
    {
      SetGameBoardState(EGameBoardState.Resolution);

      // Gravity waits gravityStartDelay only if the last explosion was flagged as a special candy
      // one.
      float delay = didAnySpecialCandyExplode ? Tuning.game.gravityStartDelay : 0;

      ApplyGravity(delay);

      didAnySpecialCandyExplode = false;
    }

    /// <summary>
    /// End of a move: may spread chocolate, unlocks input, announces MoveCompletedEvent and
    /// rescans.
    /// </summary>
    void StartWrapUpPhase()
    {
      // ExpandChocolate itself does nothing if a chocolate was destroyed this move.
      if ( expandChocolate )
      {
        ExpandChocolate();
      }

      inputLocked = false;
      explodedChocolate = false;

      EventManager.Raise( new MoveCompletedEvent() );

      StartScanPhase();
    }

    /// <summary>
    /// Starts play on the loaded level: resets selection, hints, end-of-game and shuffle state,
    /// registers the completion listener and scans; timed levels also start the one-second
    /// countdown.
    /// </summary>
    public void StartGame()
    {
      selectedTile = null;
      suggestionShown = false;
      highlightSuggestionCountdown = Tuning.game.timeBetweenMatchSuggestions;
      matches.Clear();
      randomIndices.Clear();
      randomTiles.Clear();

      SetGameBoardState(EGameBoardState.Scan);

      gameEndTime = -1f;
      gameEndEarlyOutActive = false;
      gameEndEarlyOutTriggered = false;

      ConsecutiveShuffleCount = 0;
      regenerateLevelCountdown = Tuning.game.timeBetweenLevelRegeneration;
      needToRegenerate = false;
      expandChocolate = true;

      EventManager.AddListener<TilePresentationCompleteEvent>( OnTilePresentationComplete );

      candyScalingEnabled = false;

      StartScanPhase();

      if ( level.limitType == LimitType.Time )
      {
        countdownCoroutineId = BetterCoroutines.Start(StartCountdown());
      }

      DetectPossibleSwaps();
    }

    /// <summary>
    /// Records when the game ended, which starts the early-out timer in CheckGameEndEarlyOut, and
    /// stops a running countdown.
    /// </summary>
    public void EndGame()
    {
      selectedTile = null;

      gameEndTime = Time.time;

      BetterCoroutinesUtil.AttemptStop( ref countdownCoroutineId );
    }

    public void Continue()
    {

    }

    /// <summary>
    /// Lowers currentLimit by one each second, so a limit of 60 runs for about 60 seconds before
    /// the screen checks the end. EndGame stops it early.
    /// </summary>
    private IEnumerator StartCountdown()
    {
      while ( currentLimit > 0 )
      {
        yield return BetterCoroutines.WaitForSeconds(1f);
        currentLimit -= 1;
        UpdateLimitText();
      }
      matchGameScreen.CheckEndGame();
    }

    /// <summary>
    /// Only timed levels refresh the count here; move levels are refreshed by PerformMove.
    /// </summary>
    void UpdateLimitText()
    {
      if ( level.limitType == LimitType.Moves )
      {
      }
      else if ( level.limitType == LimitType.Time )
      {
        matchGameScreen.UpdateMoveCount();
      }
    }

    /// <summary>
    /// Resolves a swap that forms a combo: both tiles tween to each other's place, the grid and
    /// their coordinates are swapped at once, and when tile B arrives the pair becomes one
    /// SpecialCandy match that goes straight to AnimateMatchedTiles.
    /// </summary>
    void HandleComboInput( Combo combo, GameObject tileA, GameObject tileB )
    {
      GameObject tileBCopy = tileB;
      // Tile B draws above tile A while they cross; its order is reset when it lands.
      tileB.GetComponent<SpriteRenderer>().sortingOrder = 1;

      SetGameBoardState(EGameBoardState.Match);

      // These tweens are not counted in numTilesPresenting; the phase advances from the OnComplete
      // callback instead.
      tileA.transform.DOMove(tileB.transform.position, 0.25f);
      tileB.transform.DOMove(tileA.transform.position, 0.25f)
        .OnComplete( () =>
        {
          // The grid swap below runs before this callback, so these lookups return the tiles' new
          // cells.
          int idxA = tiles.FindIndex(x => x == tileB);
          int idxB = tiles.FindIndex(x => x == tileA);

          tileBCopy.GetComponent<SpriteRenderer>().sortingOrder = 0;

          matches.Clear();

          Match match = new Match();
          match.type = MatchType.SpecialCandy;

          var coordsB = GetCoords(idxA);
          match.AddTile(tileB, coordsB.x, coordsB.y);
          var coordsA = GetCoords(idxB);
          match.AddTile(tileA, coordsA.x, coordsA.y);
          matches.Add( match );

          // A resolved combo ends any run of reshuffles.
          ConsecutiveShuffleCount = 0;
          AnimateMatchedTiles( matches );

        } );

      int index = tiles.FindIndex(x => x == tileA);
      int index2 = tiles.FindIndex(x => x == tileB);

      tiles[index] = tileB;
      tiles[index2] = tileA;

      var coordsFirst = GetCoords(index2);
      var coordsSecond = GetCoords(index);

      tileA.GetComponent<Tile>().x = coordsFirst.x;
      tileA.GetComponent<Tile>().y = coordsFirst.y;

      tileB.GetComponent<Tile>().x = coordsSecond.x;
      tileB.GetComponent<Tile>().y = coordsSecond.y;

      lastSelectedTile = tileB;

      lastSelectedTileX = coordsSecond.x;
      lastSelectedTileY = coordsSecond.y;

      lastOtherSelectedTile = tileA;

      lastOtherSelectedTileX = coordsFirst.x;
      lastOtherSelectedTileY = coordsFirst.y;

      selectedTile = null;

      // The move is charged as soon as the swap starts.
      PerformMove();
    }

    /// <summary>
    /// Resolves a valid swap: two counted presentations move the tiles, the grid and coordinates
    /// swap at once, and the swapped tiles are remembered for special candy placement. Because the
    /// phase is Match, HandleMatches runs when both presentations have finished.
    /// </summary>
    void HandleSwapInput( GameObject tileA, GameObject tileB )
    {
      GameObject tileBCopy = tileB;
      tileB.GetComponent<SpriteRenderer>().sortingOrder = 1;

      SetGameBoardState(EGameBoardState.Match);
      isPlayerMatch = true;
      isFromBooster = false;

      var moveTileAPresentation = new TileTransition(tileA, tileB.transform.position, 0.25f, defaultTilePresentationCompletionCallback);
      pendingTilePresentations.Add(moveTileAPresentation);

      // Tile B's callback also restores its draw order and raises the same single event, so the
      // two increments stay balanced.
      TweenCallback collectableCallback = () =>
      {
        tileBCopy.GetComponent<SpriteRenderer>().sortingOrder = 0;

        EventManager.Raise(new TilePresentationCompleteEvent());
      };

      var moveTileBPresentation = new TileTransition(tileB, tileA.transform.position, 0.25f, collectableCallback);
      pendingTilePresentations.Add(moveTileBPresentation);

      int idxA = tiles.FindIndex(x => x == tileA);
      int idxB = tiles.FindIndex(x => x == tileB);

      tiles[idxA] = tileB;
      tiles[idxB] = tileA;

      var coordsB = GetCoords(idxB);
      var coordsA = GetCoords(idxA);

      tileA.GetComponent<Tile>().x = coordsB.x;
      tileA.GetComponent<Tile>().y = coordsB.y;

      tileB.GetComponent<Tile>().x = coordsA.x;
      tileB.GetComponent<Tile>().y = coordsA.y;

      lastSelectedTile = tileB;

      lastSelectedTileX = coordsA.x;
      lastSelectedTileY = coordsA.y;

      // Colours are remembered only for candies; for other tiles the previous values stay.
      if ( tileBCopy.GetComponent<Candy>() != null )
      {
        lastSelectedCandyColor = tileB.GetComponent<Candy>().color;
      }

      lastOtherSelectedTile = tileA;

      lastOtherSelectedTileX = coordsB.x;
      lastOtherSelectedTileY = coordsB.y;

      if ( tileA.GetComponent<Candy>() != null )
      {
        lastOtherSelectedCandyColor = tileA.GetComponent<Candy>().color;
      }

      selectedTile = null;

      Singleton<AudioManager>.Instance.Events.gameplaySFX.gemSwap.Play();
      PerformMove();
    }

    /// <summary>
    /// A second tap on the pressed tile lets the tile react. OnTapped reports the tiles it affects;
    /// those still on the board form one SpecialCandy match, the move is charged, and the match
    /// goes to AnimateMatchedTiles.
    /// </summary>
    void HandleSelectedTileTapped()
    {
      expandChocolate = false;
      selectedTile.GetComponent<Tile>().OnTapped(this, delegate( List<GameObject> result ) {
        PerformMove();

        matches.Clear();

        Match match = new Match();
        match.type = MatchType.SpecialCandy;

        var itemCount = result.Count;
        for ( int i = 0; i < itemCount; i++ ) {
          var tile = result[ i ];
          // Tiles no longer in the grid are skipped, so the match holds only cells that exist.
          int idx = tiles.FindIndex( x => x == tile );
          if ( idx != -1 )
          {
            var coords = GetCoords(idx);
            match.AddTile( tile, coords.x, coords.y );
          }
        }

        matches.Add( match );

        ConsecutiveShuffleCount = 0;
        AnimateMatchedTiles( matches );
      } );
    }

    /// <summary>
    /// Plays a failed swap: in the same row or column the two tiles cross and come back, otherwise
    /// only the error sound plays. The grid is not changed.
    /// </summary>
    void HandleIllegitimateSwap( GameObject tileA, GameObject tileB )
    {
      int indxB = tiles.FindIndex( x => x == tileB );
      int indxA = tiles.FindIndex( x => x == tileA );

      if ( indxA != -1 && indxB != -1 )
      {
        GameObject tileBCopy = tileB;
        GameObject tileACopy = tileA;

        tileB.GetComponent<SpriteRenderer>().sortingOrder = 1;

        Vector3 tileBPos = tilePositions[ indxB ];
        Vector3 tileAPos = tilePositions[ indxA ];

        if ( tileA.GetComponent<Tile>().x == tileB.GetComponent<Tile>().x ||
             tileA.GetComponent<Tile>().y == tileB.GetComponent<Tile>().y )
        {
          // The phase stays Input, so the completion events only lower the counter and no matching
          // starts.
          isPlayerMatch = true;
          isFromBooster = false;

          var moveTileBPresentation = new TileTransition(tileB, tileAPos, 0.2f, defaultTilePresentationCompletionCallback);
          pendingTilePresentations.Add(moveTileBPresentation);

          // When tile A arrives, its callback raises its event and queues both return moves. Four
          // presentations run in all, each raising one event, so the counter returns to zero.
          TweenCallback backCallback = () =>
          {
            EventManager.Raise(new TilePresentationCompleteEvent());

            TileTransition moveTileABackPresentation = new TileTransition(tileACopy, tileAPos, 0.2f, defaultTilePresentationCompletionCallback);
            pendingTilePresentations.Add(moveTileABackPresentation);

            TweenCallback finalCallback = () =>
            {
              tileBCopy.GetComponent<SpriteRenderer>().sortingOrder = 0;

              EventManager.Raise(new TilePresentationCompleteEvent());
            };

            TileTransition moveTileBBackPresentation = new TileTransition(tileBCopy, tileBPos, 0.2f, finalCallback);
            pendingTilePresentations.Add(moveTileBBackPresentation);
          };

          TileTransition moveTileAPresentation = new TileTransition(tileA, tileBPos, 0.2f, backCallback);
          pendingTilePresentations.Add(moveTileAPresentation);
        }

        Singleton<AudioManager>.Instance.Events.gameplaySFX.gemSwapInvalid.Play();
      }
      else
      {
        // Either tile is missing from the grid; nothing moves.
        Debug.Log( string.Format( "HandleIllegitimateSwap: tileA idx ({0}), tileB idx ({1})", indxA, indxB ) );
      }

      selectedTile = null;
    }

    /// <summary>
    /// Hint: picks a random playable swap with the same filter as StartScanPhase; if none exists,
    /// highlights a colour bomb next to a candy. When neither is found suggestionShown stays false,
    /// so HandleInput calls this again on the following frames.
    /// </summary>
    void SuggestMatch()
    {
      List<Swap> playableSwaps =
        new List<Swap>(swapsDetector.possibleSwaps);

      playableSwaps.RemoveAll(x =>
      {
        int indxA = x.tileA.GetComponent<Tile>().x + x.tileA.GetComponent<Tile>().y * level.width;
        int indxB = x.tileB.GetComponent<Tile>().x + x.tileB.GetComponent<Tile>().y * level.width;

        return ( level.tiles[ indxA ] != null && level.tiles[ indxA ].elementType == ElementType.Ice ) ||
               ( level.tiles[ indxB ] != null && level.tiles[ indxB ].elementType == ElementType.Ice ) ||
                 x.tileA.GetComponent<SpecialBlock>() != null ||
                 x.tileB.GetComponent<SpecialBlock>() != null;
      } );

      if ( playableSwaps.Count > 0 )
      {
        HighlightRandomMatch( playableSwaps );
        return;
      }

      // Special check to find combos like:
      // 
      // X     C     X   
      // XX   XX    XX   
      // C            C  
      // where X = normal candy, C = color bomb

      bool foundColorBombCombo = false;
      GameObject playableColorBomb = null;
      GameObject playableNeighbour = null;
      for ( int row = 0; row < level.height; row++ )
      {
        for ( int col = 0; col < level.width; col++ )
        {
          int index = col + row * level.width;
          GameObject go = tiles[ index ];
          if ( go != null && go.GetComponent<ColorBomb>() != null && level.tiles[ index ].elementType == ElementType.None )
          {
            playableColorBomb = go;

            GameObject leftTile1 = GetTile( col - 1, row );
            GameObject rightTile1 = GetTile( col + 1, row );
            GameObject topTile1 = GetTile( col, row - 1 );
            GameObject bottomTile1 = GetTile( col, row + 1 );

            if ( leftTile1 != null && leftTile1.GetComponent<Candy>() != null )
            {
              foundColorBombCombo = true;
              playableNeighbour = leftTile1;
              break;
            }
            else if ( rightTile1 != null && rightTile1.GetComponent<Candy>() != null )
            {
              foundColorBombCombo = true;
              playableNeighbour = rightTile1;
              break;
            }
            else if ( topTile1 != null && topTile1.GetComponent<Candy>() != null )
            {
              foundColorBombCombo = true;
              playableNeighbour = topTile1;
              break;
            }
            else if ( bottomTile1 != null && bottomTile1.GetComponent<Candy>() != null )
            {
              foundColorBombCombo = true;
              playableNeighbour = bottomTile1;
              break;
            }
          }
        }
      }

      if ( foundColorBombCombo )
      {
        HighlightColorBomb( playableColorBomb, playableNeighbour );
        return;
      }
    }

    /// <summary>
    /// Blocks taps by disabling every tile collider, shows the popup with no buttons and starts the
    /// timed reshuffle; ShuffleLevel re-enables the colliders as the tiles land.
    /// </summary>
    public void ShowRegenerateLevelPrompt()
    {
      for ( int i = 0; i < tiles.Count; i++ )
      {
        if ( tiles[ i ] != null && tiles[ i ].GetComponent<BoxCollider2D>() != null )
        {
          tiles[ i ].GetComponent<BoxCollider2D>().enabled = false;
        }
      }

      GenericPopupScreen.Show("No Matches", "Reshuffling!");
      GamePopup<GenericPopupScreen>.EnableOkButton(false);
      GamePopup<GenericPopupScreen>.EnableNoButton(false);
      GamePopup<GenericPopupScreen>.EnableCloseButton(false);
      BetterCoroutines.Start( DismissPromptAndReshuffle() );
    }

    /// <summary>
    /// After 1.5 seconds closes the popup, lets the screen check the end, then reshuffles.
    /// </summary>
    private IEnumerator DismissPromptAndReshuffle()
    {
      yield return BetterCoroutines.WaitForSeconds(1.5f);

      Menu<GenericPopupScreen>.Instance.OnBackPressed();
      matchGameScreen.CheckEndGame();
      ShuffleLevel();
    }

    /// <summary>
    /// Early-out after the game ended: once gameEndEarlyOutDelay seconds have passed since EndGame
    /// it becomes active, and the next mouse release sets gameEndEarlyOutTriggered for
    /// AwardSpecialCandiesAsync.
    /// </summary>
    public void CheckGameEndEarlyOut()
    {
      if ( gameEndEarlyOutActive )
      {
        if ( !gameEndEarlyOutTriggered )
        {
          if ( Input.GetMouseButtonUp(0) )
          {
            Debug.Log( "GameEndEarlyOutTriggered" );
            gameEndEarlyOutTriggered = true;
          }
        }
      }
      else if ( gameEndTime != -1 )
      {
        if ( Time.time - gameEndTime > Tuning.game.gameEndEarlyOutDelay )
        {
          Debug.Log( "GameEndEarlyOutActive" );
          gameEndEarlyOutActive = true;
        }
      }
    }

    /// <summary>
    /// Per-frame input for normal play in the Input phase: runs the reshuffle and hint timers,
    /// handles taps on the selected tile, then presses and drags that select a tile and try to swap
    /// it with the neighbour under the pointer.
    /// </summary>
    public void HandleInput()
    {
      if ( !CanHandleInput || tutorialBusy )
      {
        return;
      }

      // Counts down only while no playable move exists; at zero the reshuffle prompt opens and the
      // timer restarts.
      if (needToRegenerate)
      {
        regenerateLevelCountdown -= Time.deltaTime;
        if (regenerateLevelCountdown <= 0)
        {
          ShowRegenerateLevelPrompt();
          needToRegenerate = false;
          regenerateLevelCountdown = Tuning.game.timeBetweenLevelRegeneration;
        }
      }

      highlightSuggestionCountdown -= Time.deltaTime;

      if (!suggestionShown && highlightSuggestionCountdown <= 0)
      {
        SuggestMatch();
      }

      // The release is handled before the lock checks, so the pressed animation is undone and a
      // tap is detected even while the board is locked.
      if (Input.GetMouseButtonUp(0))
      {
        if ( selectedTile != null && selectedTile.GetComponent<Animator>() != null && selectedTile.gameObject.activeSelf )
        {
          selectedTile.GetComponent<Animator>().SetTrigger("Unpressed");
        }

        RaycastHit2D hit =
          Physics2D.Raycast(gameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        // A release over the same tile that was pressed counts as a tap.
        if (hit.collider != null && hit.collider.gameObject == selectedTile)
        {
          HandleSelectedTileTapped();
        }

        drag = false;
      }

      // New presses wait while the board is locked, candies are still flying or end-of-level
      // awards run.
      if ( inputLocked || collectingAndConsumingCount > 0 )
      {
        return;
      }

      if ( currentlyAwarding )
      {
        return;
      }

#region Scan
      // Press: a grid tile can be picked up if it is not under ice and not a special block;
      // expandChocolate is armed for the coming move.
      if (Input.GetMouseButtonDown(0))
      {
        drag = true;

        expandChocolate = true;

        RaycastHit2D hit =
          Physics2D.Raycast(gameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

        if (hit.collider != null &&
            hit.collider.gameObject.CompareTag("Tile"))
        {
          // Colliders that are not grid tiles give -1 and are ignored.
          int indx = tiles.FindIndex(x => x == hit.collider.gameObject);

          if ( indx == -1 )
          {
            return;
          }
          else if ( level.tiles[ indx ] != null && level.tiles[ indx ].elementType == ElementType.Ice )
          {
            return;
          }
          else if ( hit.collider.GetComponent<SpecialBlock>() != null )
          {
            return;
          }

          selectedTile = hit.collider.gameObject;


          selectedTile.GetComponent<Animator>().SetTrigger("Pressed");
        }
      }

      // While dragging, the first other tile under the pointer decides the move.
      if (drag && selectedTile != null)
      {
        RaycastHit2D hit =
          Physics2D.Raycast(gameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        
        if (hit.collider != null && hit.collider.gameObject != selectedTile)
        {
          if ( hit.collider.GetComponent<SpecialBlock>() != null )
          {
            return;
          }

          if ( selectedTile.GetComponent<Animator>() != null && selectedTile.gameObject.activeSelf )
          {
            selectedTile.GetComponent<Animator>().SetTrigger("Unpressed");
          }

          int index = tiles.FindIndex(x => x == hit.collider.gameObject);

          // Dropping onto a tile under ice is refused.
          if ( index != -1 && level.tiles[ index ] != null && level.tiles[ index ].elementType == ElementType.Ice )
          {
            return;
          }

          int indexA = tiles.FindIndex( x => x == selectedTile );
          var coordsA = GetCoords(indexA);

          int indexB = tiles.FindIndex( x => x == hit.collider.gameObject );
          var coordsB = GetCoords(indexB) - coordsA;

          // Only orthogonal neighbours are accepted: a difference of (1,0) has magnitude 1, a
          // diagonal (1,1) about 1.414 and a two-cell jump 2.
          if ( coordsB.magnitude != 1 )
            return;

          List<Swap> possibleSwaps =
            swapsDetector.possibleSwaps;

          // Combos take precedence over ordinary swaps.
          Combo combo = comboDetector.GetCombo(hit.collider.gameObject.GetComponent<Tile>(),
                                               selectedTile.GetComponent<Tile>());

          if ( combo != null )
          {
            HandleComboInput( combo, hit.collider.gameObject, selectedTile );
            return;
          }

          // A swap is legal if the detector listed the pair in either order.
          if (possibleSwaps.Find(x => (x.tileA == hit.collider.gameObject && x.tileB == selectedTile)) != null ||
              possibleSwaps.Find(x => (x.tileB == hit.collider.gameObject && x.tileA == selectedTile)) != null )
          {
            HandleSwapInput( hit.collider.gameObject, selectedTile );
            return;
          }

          // Any other adjacent pair plays the failed-swap animation.
          HandleIllegitimateSwap( selectedTile, hit.collider.gameObject );
        }
      }
#endregion
    }

    /// <summary>
    /// Creates the booster for the doctor's skill type, lets it act on the chosen tile in the
    /// doctor's colour, and logs the use. Unknown types do nothing, but booster mode is turned off
    /// and the selection cleared either way.
    /// </summary>
    void HandleBoosterInputInternal( Doctor doctor, GameObject selected ) {
      Booster b = null;
      switch(doctor.Skill.SkillType) 
      {
        case BoosterType.Lollipop:
          b = new LollipopBooster();
          break;

        case BoosterType.Bomb:
          b = new BombBooster();
          break;

        case BoosterType.ColorBomb:
          b = new ColorBombBooster();
          break;

        case BoosterType.RowBomb:
          b = new RowBombBooster();
          break;


        case BoosterType.ColumnBomb:
          b = new ColumnBombBooster();
          break;

       
      }

      if(b!=null) {
        expandChocolate = false;
        b.Resolve(this, selected, doctor.Color);

        matchGameScreen.TriggerSkill(doctor);

        // This local hides the selectedTile field, hence the this. qualifier below.
        var selectedTile = selected.GetComponent<Tile>();
        var index = GetIndex(selectedTile.x, selectedTile.y);

        Analytics.doctorSkillUsed(levelNum, MenuSystem.Menu<MatchGameScreen>.Instance.MovesLeftCount, doctor.DoctorId, doctor.Skill.SkillType, index);
      }

      matchGameScreen.DisableBoosterMode(true);

      this.selectedTile = null;
    }

    /// <summary>
    /// Booster targeting: on a press in the Input phase, the grid tile under the pointer receives
    /// the doctor's booster.
    /// </summary>
    public void HandleBoosterInput( Doctor doctor )
    {
      if ( !gameBoardState.Equals( EGameBoardState.Input ) )
      {
        return;
      }

      if ( Input.GetMouseButtonDown( 0 ) )
      {
        RaycastHit2D hit =
          Physics2D.Raycast( gameCamera.ScreenToWorldPoint( Input.mousePosition ), Vector2.zero );

        if ( hit.collider != null && hit.collider.gameObject.CompareTag( "Tile" ) )
        {
          HandleBoosterInputInternal( doctor, hit.collider.gameObject );
        }
      }
    }

    /// <summary>
    /// Direct heal: triggers the skill and heals without touching the board.
    /// </summary>
    public void HandleDirectHealInput( Doctor doctor , int healingMultiplier ){
      matchGameScreen.TriggerSkill (doctor);
      matchGameScreen.HealPatient (doctor.Color, healingMultiplier);
      matchGameScreen.DisableBoosterMode(false);

      Analytics.doctorSkillUsed(levelNum, MenuSystem.Menu<MatchGameScreen>.Instance.MovesLeftCount, doctor.DoctorId, doctor.Skill.SkillType);
    }

    /// <summary>
    /// Booster swap: like HandleSwapInput, but the tiles need not form a match. The tweens are not
    /// counted; when tile B lands StartMatchingPhase runs with isFromBooster set, which keeps
    /// chocolate from spreading, and the skill is triggered and logged.
    /// </summary>
    void HandleSwitchBoosterInputInternal( Doctor doctor, GameObject tileA, GameObject tileB )
    {
      tileB.GetComponent<SpriteRenderer>().sortingOrder = 1;

      SetGameBoardState(EGameBoardState.Match);
      isPlayerMatch = true;
      isFromBooster = true;
      expandChocolate = false;

      tileA.transform.DOMove(tileB.transform.position, 0.25f);
      tileB.transform.DOMove(tileA.transform.position, 0.25f)
        .OnComplete( () =>
        {
          tileB.GetComponent<SpriteRenderer>().sortingOrder = 0;

          StartMatchingPhase();

          matchGameScreen.TriggerSkill (doctor);

          var tile = tileA.GetComponent<Tile>();
          var indexA = GetIndex(tile.x, tile.y);

          var boardTileB = tileB.GetComponent<Tile>();
          var indexB = GetIndex(boardTileB.x, boardTileB.y);

          Analytics.doctorSkillUsed(levelNum, MenuSystem.Menu<MatchGameScreen>.Instance.MovesLeftCount, doctor.DoctorId, doctor.Skill.SkillType, indexB);
          matchGameScreen.DisableBoosterMode(true);
        } );

      int index = tiles.FindIndex(x => x == tileA);
      int index2 = tiles.FindIndex(x => x == tileB);

      tiles[index] = tileB;
      tiles[index2] = tileA;

      var coordsFirst = GetCoords(index2);
      var coordsSecond = GetCoords(index);

      tileA.GetComponent<Tile>().x = coordsFirst.x;
      tileA.GetComponent<Tile>().y = coordsFirst.y;

      tileB.GetComponent<Tile>().x = coordsSecond.x;
      tileB.GetComponent<Tile>().y = coordsSecond.y;

      lastSelectedTile = tileB;

      lastSelectedTileX = coordsSecond.x;
      lastSelectedTileY = coordsSecond.y;

      if ( tileB.GetComponent<Candy>() != null )
      {
        lastSelectedCandyColor = tileB.GetComponent<Candy>().color;
      }

      lastOtherSelectedTile = tileA;

      lastOtherSelectedTileX = coordsFirst.x;
      lastOtherSelectedTileY = coordsFirst.y;

      if ( tileA.GetComponent<Candy>() != null )
      {
        lastOtherSelectedCandyColor = tileA.GetComponent<Candy>().color;
      }

      selectedTile = null;
    }

    /// <summary>
    /// Movable means a grid tile not under ice that is a candy or a collectable; special blocks and
    /// other tiles stay put. Gravity and booster swaps both use this test.
    /// </summary>
    bool IsTileMovable(GameObject tile)
    {
      bool isMovable = false;
      if ( tile.CompareTag("Tile") )
      {
        var boardTile = tile.GetComponent<Tile>();

        int index = GetIndex(boardTile.x, boardTile.y);

        ElementType elementType = ElementType.None;
        if ( index != -1 && level.tiles[ index ] != null )
        {
          elementType = level.tiles[ index ].elementType;
        }

        switch ( elementType )
        {
          case ElementType.Ice:
            isMovable = false;
            break;

          default:
            isMovable = ( tile.GetComponent<Candy>() != null ||
                          tile.GetComponent<Collectable>() != null );
            break;
        }
      }

      return isMovable;
    }

    /// <summary>
    /// Booster swap input: a press selects a movable tile, and dragging onto an orthogonal
    /// neighbour that is also movable swaps them. Indices come from the grid list rather than the
    /// tiles' own coordinates.
    /// </summary>
    public void HandleSwitchBoosterInput( Doctor doctor )
    {
      if ( !gameBoardState.Equals( EGameBoardState.Input ) )
      {
        return;
      }

      if ( Input.GetMouseButtonDown(0) )
      {
        drag = true;
        RaycastHit2D hit =
          Physics2D.Raycast(gameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

        GameObject hitObject = hit.collider != null ? hit.collider.gameObject : null;
        if ( hit.collider != null && IsTileMovable( hitObject ) )
        {
          selectedTile = hitObject;
        }
        else if ( hit.collider == null )
        {
          return;
        }
      }

      if ( Input.GetMouseButtonUp(0) )
      {
        drag = false;
      }

      if (drag && selectedTile != null)
      {
        RaycastHit2D hit =
          Physics2D.Raycast(gameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

        GameObject hitObject = hit.collider != null ? hit.collider.gameObject : null;
        if (hit.collider != null && hitObject != selectedTile && IsTileMovable( hitObject ) )
        {
          GameObject A = hitObject;
          GameObject B = selectedTile;

          int index = tiles.FindIndex( x => x == selectedTile );
          int colA = index % level.width;
          int rowA = index / level.width;

          int index2 = tiles.FindIndex( x => x == hitObject );
          int colB = index2 % level.width;
          int rowB = index2 / level.width;


          // Example on width 9: cells 10 and 11 (columns 1 and 2 of row 1) pass; 10 and 20 differ
          // by one column and one row, a diagonal, and are refused by the next test.
          if( Math.Abs( colA - colB ) > 1 || Math.Abs( rowA - rowB ) > 1 )
          {
            return;
          }

          if ( Math.Abs( colA - colB ) == 1 && Math.Abs( rowA - rowB ) == 1 )
          {
            return;
          }

          // Tile coordinates must also share a row or column before the swap runs.
          if ( A.GetComponent<Tile>().x == B.GetComponent<Tile>().x ||
               A.GetComponent<Tile>().y == B.GetComponent<Tile>().y )
          {
            HandleSwitchBoosterInputInternal( doctor, hitObject, selectedTile );
            return;
          }
        }
      }
    }

    /// <summary>
    /// Charges one move: announces PerformMoveEvent, clears hints, drops the stale swap list, arms
    /// chocolate spreading and refreshes the move display. Only move-limited levels lose a move,
    /// and the count stops at zero.
    /// </summary>
    void PerformMove()
    {
      EventManager.Raise(new PerformMoveEvent());

      ClearSuggestedMatch();

      swapsDetector.RepoPossibleSwaps();

      expandChocolate = true;

      if ( level.limitType == LimitType.Moves )
      {
        currentLimit--;
        if ( currentLimit < 0 )
        {
          currentLimit = 0;
        }
      }

      matchGameScreen.UpdateMoveCount();
    }

    public void ApplyGravity_deprecated(bool expandChocolate = true)
    {
    }

    /// <summary>
    /// Explodes the given tiles one by one after ExplodeGeneratedTilesAsyncDelay, in layering mode,
    /// without hitting neighbouring special blocks.
    /// </summary>
    public void ExplodeGeneratedTiles(List<GameObject> genTiles)
    {
      BetterCoroutines.Start( ExplodeGeneratedTilesAsync( genTiles ) );
    }

    IEnumerator ExplodeGeneratedTilesAsync(List<GameObject> genTiles)
    {
      yield return BetterCoroutines.WaitForSeconds( Tuning.game.ExplodeGeneratedTilesAsyncDelay );

      foreach ( var t in genTiles ) {
        ExplodeTile( t, false, false, ExplosionMode.Layering );
      }
    }

    /// <summary>
    /// Builds the tile a level cell asks for; random candy cells use CreateTile with its colour
    /// rule, and cell kinds other than candy, special candy, special block or collectable get no
    /// tile.
    /// </summary>
    GameObject CreateTileFromLevel(LevelTile levelTile, int x, int y)
    {
      if(levelTile is CandyTile) {
        CandyTile tile = (CandyTile)levelTile;
        if ( tile.type == CandyType.RandomCandy ) {
          return CreateTile(x, y, false);
        }

        var candy = tilePool.GetCandyPool( tile.type ).GetObject();
        candy.GetComponent<Tile>().board = this;
        candy.GetComponent<Tile>().x = x;
        candy.GetComponent<Tile>().y = y;

        return candy;
      }

      if(levelTile is SpecialCandyTile) {

        GameObject candy;

        // The special type's number selects the kind in blocks of six and idx % 6 the colour: 0-5
        // horizontal striped, 6-11 vertical striped, 12-17 wrapped, higher a colour bomb. Example:
        // 8 is vertical striped with colour 2.
        int idx = (int)((SpecialCandyTile)levelTile).type;
        if(idx >= 0 && idx <= 5) {
          candy = tilePool.GetStripedCandyPool(StripeDirection.Horizontal, (CandyColor)(idx%6)).GetObject();
        }
        else if(idx <= 11) {
          candy = tilePool.GetStripedCandyPool(StripeDirection.Vertical, (CandyColor)(idx%6)).GetObject();
        }
        else if(idx <= 17) {
          candy = tilePool.GetWrappedCandyPool((CandyColor)(idx%6)).GetObject();
        }
        else {
          candy = tilePool.GetColorBombPool((CandyColor)(idx%6)).GetObject();
        }

        candy.GetComponent<Tile>().board = this;
        candy.GetComponent<Tile>().x = x;
        candy.GetComponent<Tile>().y = y;

        return candy;
      }

      if(levelTile is SpecialBlockTile) {
        SpecialBlockTile tile = (SpecialBlockTile)levelTile;

        var candy = tilePool.GetSpecialBlockPool( tile.type ).GetObject();
        candy.GetComponent<Tile>().board = this;
        candy.GetComponent<Tile>().x = x;
        candy.GetComponent<Tile>().y = y;

        return candy;
      }

      if ( levelTile is CollectableTile )
      {
        CollectableTile tile = (CollectableTile)levelTile;

        var collectable = tilePool.GetCollectablePool( tile.type ).GetObject();
        collectable.GetComponent<Tile>().board = this;
        collectable.GetComponent<Tile>().x = x;
        collectable.GetComponent<Tile>().y = y;

        return collectable;
      }

      return null;
    }

    /// <summary>
    /// Makes a new tile for a cell. Colours that would complete a line of three with the two tiles
    /// to the left or the two above are removed from the choice.
    /// </summary>
    GameObject CreateTile(int x, int y, bool runtime)
    {
      var availableColors = new List<CandyColor>();
      availableColors.AddRange(level.availableColors);

      // check left two
      GameObject leftTile1 = GetTile(x - 1, y);
      GameObject leftTile2 = GetTile(x - 2, y);

      // Example: if the two cells to the left hold red candies, red is removed from the available
      // colours.
      if( leftTile1 != null && leftTile2 != null &&
        leftTile1.GetComponent<Candy>() != null && leftTile2.GetComponent<Candy>() != null &&
         leftTile1.GetComponent<Candy>().color == leftTile2.GetComponent<Candy>().color ) {
          CandyColor t = availableColors.Find(a => (a == leftTile1.GetComponent<Candy>().color));
          availableColors.Remove(t);
      }

      // check top two
      GameObject topTile1 = GetTile(x, y - 1);
      GameObject topTile2 = GetTile(x, y - 2);

      if( topTile1 != null && topTile2 != null &&
        topTile1.GetComponent<Candy>() != null && topTile2.GetComponent<Candy>() != null
        && topTile1.GetComponent<Candy>().color == topTile2.GetComponent<Candy>().color ) {
            CandyColor t = availableColors.Find(a => (a == topTile1.GetComponent<Candy>().color));
            availableColors.Remove(t);
      }

      GameObject tile;

      // During play (runtime) a collectable may replace the candy. Types are tried in shuffled
      // order; a type below its cap and still eligible spawns for sure while under its minimum,
      // otherwise with its spawn chance. The first type that passes wins; if none does, a candy is
      // made.
      if ( runtime && eligibleCollectables.Count > 0 )
      {
        var collectableTypes = new List<CollectableType>( eligibleCollectableSpawnChanceTuning.Keys );
        var ordering = new List<int>();
        int count = collectableTypes.Count;
        for ( int i = 0; i < count; i++ )
        {
          ordering.Add( i );
        }
        ListShuffle.Shuffle( ordering, rng );

        bool attemptSpawn = false;
        var candyType = CollectableType.Regular;
        for ( int i = 0; i < count; i++ )
        {
          candyType = collectableTypes[ ordering[ i ] ];
          var tuning = eligibleCollectableSpawnChanceTuning[ candyType ];
          int numOnBoard = collectablesOnBoard[ candyType ];

          if ( numOnBoard < tuning.minMax.y && eligibleCollectables.Contains( candyType ) )
          {
            if ( numOnBoard < tuning.minMax.x )
            {
              attemptSpawn = true;
              break;
            }

            if ( rng.NextDouble() * 99 < tuning.spawnChance )
            {
              attemptSpawn = true;
              break;
            }
          }
        }

        if ( attemptSpawn )
        {
          tile = tilePool.GetCollectablePool( candyType ).GetObject();

          // A spawned collectable uses up one eligibility entry and raises its on-board count.
          eligibleCollectables.Remove( candyType );
          collectablesOnBoard[ candyType ]++;
        }
        else
        {
          // Next's upper bound is exclusive, so every remaining colour can be chosen.
          tile = tilePool.GetCandyPool( availableColors[ rng.Next( 0, availableColors.Count ) ] ).GetObject();
        }
      }
      else
      {
        tile = tilePool.GetCandyPool( availableColors[ rng.Next( 0, availableColors.Count ) ] ).GetObject();
      }

      tile.GetComponent<Tile>().board = this;
      tile.GetComponent<Tile>().x = x;
      tile.GetComponent<Tile>().y = y;

      return tile;
    }

    /// <summary>
    /// Places a new special tile in the cell at its world position with a spawn effect. The grid
    /// entry is overwritten without touching the previous occupant; ExpandChocolate and
    /// AwardSpecialCandiesAsync return the old tile themselves.
    /// </summary>
    public GameObject CreateHorizontalStripedTile(int x, int y, CandyColor color)
    {
      int index = x + y * level.width;
      var candy = tilePool.GetStripedCandyPool(StripeDirection.Horizontal, color).GetObject();
      candy.GetComponent<Tile>().board = this;
      candy.GetComponent<Tile>().x = x;
      candy.GetComponent<Tile>().y = y;
      candy.transform.position = tilePositions[index];

      tiles[index] = candy;

      CreateSpawnParticles( candy.transform.position );

      return candy;
    }

    public GameObject CreateVerticalStripedTile(int x, int y, CandyColor color)
    {
      int index = x + y * level.width;
      var candy = tilePool.GetStripedCandyPool(StripeDirection.Vertical, color).GetObject();
      candy.GetComponent<Tile>().board = this;
      candy.GetComponent<Tile>().x = x;
      candy.GetComponent<Tile>().y = y;
      candy.transform.position = tilePositions[index];

      tiles[index] = candy;

      CreateSpawnParticles( candy.transform.position );

      return candy;
    }

    public GameObject CreateWrappedTile(int x, int y, CandyColor color)
    {
      int index = x + y * level.width;
      var wrappedcandy = tilePool.GetWrappedCandyPool(color).GetObject();
      wrappedcandy.GetComponent<Tile>().board = this;
      wrappedcandy.GetComponent<Tile>().x = x;
      wrappedcandy.GetComponent<Tile>().y = y;
      wrappedcandy.transform.position = tilePositions[index];

      tiles[index] = wrappedcandy;

      CreateSpawnParticles( wrappedcandy.transform.position );

      return wrappedcandy;
    }

    public GameObject CreateColorBomb(int x, int y, CandyColor color)
    {
      int index = x + y * level.width;
      var colorBomb = tilePool.GetColorBombPool(color).GetObject();
      // Colour bombs are set up through their ColorBomb component rather than Tile.
      colorBomb.GetComponent<ColorBomb>().board = this;
      colorBomb.GetComponent<ColorBomb>().x = x;
      colorBomb.GetComponent<ColorBomb>().y = y;
      colorBomb.transform.position = tilePositions[index];

      tiles[index] = colorBomb;

      CreateSpawnParticles( colorBomb.transform.position );

      return colorBomb;
    }

    public GameObject CreateChocolate(int x, int y)
    {
      int index = x + y * level.width;
      var chocolate = tilePool.chocolatePool.GetObject();
      chocolate.GetComponent<Tile>().board = this;
      chocolate.GetComponent<Tile>().x = x;
      chocolate.GetComponent<Tile>().y = y;
      chocolate.transform.position = tilePositions[index];

      tiles[index] = chocolate;

      CreateSpawnParticles( chocolate.transform.position );

      return chocolate;
    }

    void CreateSpawnParticles( Vector2 position )
    {
      var particle = fxPool.spawnParticles.GetObject();
      particle.transform.position = position;

      foreach ( var pas in particle.GetComponentsInChildren<ParticleSystem>() )
      {
        pas.Play();
      }
    }

    public GameObject GetTile(Vector2Int coords)
    {
      return GetTile(coords.x, coords.y);
    }

    bool GetIsValidCoordinate(Vector2Int coords)
    {
      return GetIsValidCoordinate(coords.x, coords.y);
    }

    /// <summary>
    /// Inside the board's width and height; holes still count as valid.
    /// </summary>
    bool GetIsValidCoordinate(int x, int y)
    {
      return x >= 0 && x < level.width && y >= 0 && y < level.height;
    }

    public GameObject GetTile(int x, int y)
    {
      if (GetIsValidCoordinate(x, y))
      {
        return tiles[x + y * level.width];
      }
      return null;
    }

    /// <summary>
    /// Flat-index lookup; only the range 0 to width * height - 1 is checked.
    /// </summary>
    public GameObject GetTile(int index)
    {
      if ( index >= 0 && index < level.width * level.height )
      {
        return tiles[ index ];
      }
      return null;
    }

    void SetTile(GameObject tile, int x, int y)
    {
      if (GetIsValidCoordinate(x, y))
      {
        tiles[x + y * level.width] = tile;
      }
    }

    /// <summary>
    /// Turns each exploded candy into a particle that flies to the doctor of its colour or to the
    /// collect bar, where it is counted, charges or heals. Particles start one after another, and
    /// the phase moves on when a timer covering the start offsets ends, not when every particle has
    /// arrived; collectingAndConsumingCount keeps input blocked until they have.
    /// </summary>
    void CollectAndConsumeCandies()
    {
      List<CollectingCandy> collectingCandies = new List<CollectingCandy>();

      foreach ( var explosionInfo in explosionInfoList )
      {
        CandyColor color = explosionInfo.color;

        var particle = fxPool.GetChargeSkillEffects( color ).GetObject();

        particle.transform.position = explosionInfo.position;
        collectingCandies.Add( new CollectingCandy( color, particle, matchGameScreen.DoctorsByCandyColors.ContainsKey( color ), matchGameScreen.GetGoalUI( color ) ) );
      }

      // Emptied so the next explosion starts from a clean list.
      explosionInfoList.Clear();

      SetGameBoardState(EGameBoardState.Match_ConsumeCandies);

      // Lowered once per particle when it finishes.
      collectingAndConsumingCount += collectingCandies.Count;
      bool doctorExists = false;

      int collectedCount = 0;
      float collectDelay = 0f;
      int consumeCount = 0;
      float consumeTime = Tuning.game.candyHoldingTime;
      float moveDelay = 0f;
      // Share of the collect time spent scaling up; the rest scales back down.
      float scaleTimePct = 0.3f;

      TweenCallback candyScaleCompleteCallback = null;
      foreach ( var item in collectingCandies )
      {
        CandyColor candyColor = item.color;

        doctorExists |= item.doctorExists;

        // Doctor or bar
        Vector3 collectEndPos = item.doctorExists ?
          matchGameScreen.DoctorsByCandyColors[ candyColor ].Skill.transform.position + new Vector3( 1, -1 ) :
          matchGameScreen.GetCollectGemEndPosition();

        // Without a doctor the particle flies straight to the bar and takes collect plus consume
        // time.
        float collectTime = item.doctorExists ? Tuning.game.candyCollectingTime :
                             Tuning.game.candyCollectingTime + Tuning.game.candyConsumingTime;
        float itemConsumeTime = consumeTime;

        // Scale-up runs as a counted presentation; its callback starts the scale-down and raises
        // the completion event.
        if ( candyScalingEnabled )
        {
          float newScale = Tuning.game.candyScale;
          candyScaleCompleteCallback = () =>
          {
            item.particle.transform.DOScale(1f, Tuning.game.candyCollectingTime * (1f - scaleTimePct));
            EventManager.Raise(new TilePresentationCompleteEvent());
          };

          TileScale scaling = new TileScale(item.particle, new Vector3(newScale, newScale, newScale), Tuning.game.candyCollectingTime * scaleTimePct, candyScaleCompleteCallback, Ease.Unset, moveDelay);
          pendingTilePresentations.Add(scaling);
        }

        // The heal preview is shown at once; the real heal happens when the particle arrives.
        matchGameScreen.PreviewHealPatient(item.doctorExists ? matchGameScreen.GetHealAmount(candyColor) : Tuning.game.defaultHeal);

        if ( item.doctorExists )
        {
          matchGameScreen.ChargeDoctorPreview( candyColor, 1 );
        }

        // Doctor particle: on arrival charges the doctor, waits its consume time, then flies on to
        // the bar, where the candy is counted and the patient healed by colour. Other particles
        // are counted and heal the default amount on arrival.
        item.particle.transform.DOMove(collectEndPos, collectTime).SetEase(Ease.OutSine).SetDelay(moveDelay).
          OnComplete( () =>
          {
            if( item.doctorExists ) {
              matchGameScreen.ChargeDoctor( candyColor, 1 );

              collectedCount++;
              Vector3 absorbDest = matchGameScreen.GetCollectGemEndPosition();
              item.particle.transform.DOMove( absorbDest, Tuning.game.candyConsumingTime ).SetEase( Ease.OutSine ).SetDelay( itemConsumeTime ).
                OnComplete(() =>
                {
                  fxPool.GetChargeSkillEffects(candyColor).ReturnObject( item.particle );
                  gameState.AddCandy( candyColor );
                  item.UpdateGoalUI( gameState );
                  collectingAndConsumingCount--;
                  matchGameScreen.HealPatient( candyColor );

                  collectedCount--;
                });
            } else {
              fxPool.GetChargeSkillEffects(candyColor).ReturnObject( item.particle );
              gameState.AddCandy( candyColor );
              item.UpdateGoalUI( gameState );
              collectingAndConsumingCount--;
              matchGameScreen.HealPatient( Tuning.game.defaultHeal );

              consumeCount++;
            }
          } );

        // Start offsets grow by timeBetweenCandyCollecting until their sum reaches
        // maxCollectingTime. Example with a step of 0.05 and a maximum of 0.2: particles start at
        // 0, 0.05, 0.10, 0.15, and later ones also at about 0.15.
        collectDelay += Tuning.game.timeBetweenCandyCollecting;
        if ( collectDelay < Tuning.game.maxCollectingTime )
        {
          moveDelay += Tuning.game.timeBetweenCandyCollecting;
        }

        // Each doctor particle holds a little longer than the previous one, up to
        // maxConsumingTime.
        if ( item.doctorExists && consumeTime < Tuning.game.maxConsumingTime )
        {
          consumeTime += Tuning.game.timeBetweenCandyConsuming;
        }
      }

      // If any doctor is involved the phase also waits candyHoldingTime.
      if ( doctorExists )
      {
        moveDelay += Tuning.game.candyHoldingTime;
      }

      // One timer covers the start offsets; when it fires, the Match_ConsumeCandies phase ends.
      ++numTilesPresenting;
      BetterCoroutines.Start(RaiseTilePresentationCompleteEvent(moveDelay));
    }

    /// <summary>
    /// Explosion used by the end-of-level award: explodes the tile and everything its blast
    /// reaches, and returns the positions of the award specials caught in it. Those specials are
    /// added to trackedGOs so AwardSpecialCandiesAsync does not fire them again.
    /// </summary>
    List<Vector3> ExplodeTile(GameObject tile, List<GameObject> createdTiles, HashSet<GameObject> trackedGOs, bool destroyNeighbouringSpecialBlocks)
    {
      var explodedTiles = new List<GameObject>();
      ExplodeTileRecursive( tile, explodedTiles );

      List<Vector3> positions = new List<Vector3>();

      if ( createdTiles != null )
      {
        // The exploded tile itself is in the list, so its own position is returned when it is one
        // of createdTiles.
        var intersection = createdTiles.Intersect( explodedTiles );

        foreach ( GameObject createdTile in intersection )
        {
          positions.Add( createdTile.transform.position );

          if ( trackedGOs != null )
          {
            trackedGOs.Add( createdTile );
          }
        }
      }

      // The candies of this blast replace any earlier contents of explosionInfoList.
      explosionInfoList.Clear();
      explosionInfoList.AddRange( ExplodeTiles( explodedTiles, destroyNeighbouringSpecialBlocks ) );

      return positions;
    }

    /// <summary>
    /// Removes each listed tile still on the board: plays its effect, clears overlay elements in
    /// the given mode, and returns candies and destructable tiles to their pools. Returns one
    /// Exploding entry per candy for the collect step. Their scores are added to the game state.
    /// </summary>
    public List<Exploding> ExplodeTiles(List<GameObject> explodedTiles, bool destroyNeighbouringSpecialBlocks,
                   bool specialCandyExploded = false,
                   ExplosionMode mode = ExplosionMode.Layering,
                   bool fxEnabled = true)
    {
      // The flag is overwritten, not combined, so the last call decides the gravity delay.
      didAnySpecialCandyExplode = specialCandyExploded;

      List<Exploding> explosioninfos = new List<Exploding>();
      int scoreAdd = 0;
      foreach ( GameObject explodedTile in explodedTiles )
      {
        // Tiles no longer in the grid are skipped.
        int idx = tiles.FindIndex(x => x == explodedTile);

        if ( idx != -1 )
        {
          var boardTile = explodedTile.GetComponent<Tile>();
          if ( fxEnabled )
          {
            boardTile.ShowExplosionFx( fxPool );
          }

          scoreAdd += gameConfig.GetTileScore(explodedTile.GetComponent<Tile>());

          // Layering removes one layer: a special block on the tile (and, if requested, around it)
          // or else one overlay layer. All removes special blocks and every overlay layer.
          if ( mode == ExplosionMode.Layering )
          {
            DestroyLayer( explodedTile, destroyNeighbouringSpecialBlocks );
          }
          else if ( mode == ExplosionMode.All )
          {
            DestroySpecialBlocks( explodedTile, destroyNeighbouringSpecialBlocks );
            DestroyElements( explodedTile, mode );
          }

          Candy candy = explodedTile.GetComponent<Candy>();
          // Only candies and destructable tiles leave the grid; others stay in place after their
          // effect and score.
          if ( candy != null || boardTile.destructable )
          {
            explodedTile.GetComponent<PooledObject>().pool.ReturnObject(explodedTile);
            tiles[ idx ] = null;

            if ( candy != null )
            {
              CandyColor color = candy.color;
              explosioninfos.Add( new Exploding( color, explodedTile.transform.position ) );
            }
          }
        }
      }

      UpdateScore( scoreAdd );
      return explosioninfos;
    }

    /// <summary>
    /// Preview: collects the tiles a blast from this tile would reach without changing the board.
    /// Each tile is deactivated only while its Explode runs and restored afterwards.
    /// </summary>
    public List<GameObject> MockExplodeTile( GameObject tile )
    {
      var explodedTiles = new List<GameObject>();
      ExplodeTileRecursive( tile, explodedTiles, true );
      return explodedTiles;
    }

    /// <summary>
    /// Explodes the tile and its blast chain and returns the candies for collection.
    /// </summary>
    public List<Exploding> ExplodeTile(GameObject tile, bool destroyNeighbouringSpecialBlocks,
                   bool specialCandyExploded = false,
                   ExplosionMode mode = ExplosionMode.Layering,
                   bool fxEnabled = true)
    {
      var explodedTiles = new List<GameObject>();
      ExplodeTileRecursive(tile, explodedTiles);

      return ExplodeTiles(explodedTiles, destroyNeighbouringSpecialBlocks,
        specialCandyExploded, mode, fxEnabled);
    }

    /// <summary>
    /// Explodes the booster's tiles with booster rules, then optionally creates a special and fires
    /// it; the candies of its blast are collected with the others.
    /// </summary>
    public void HandleExplosionViaBooster(List<GameObject> explodedTiles, Func<GameObject> createTile, bool destroyNeighbouringSpecialBlocks = false, ExplosionMode explosionMode = ExplosionMode.Layering)
    {
      // The list is rebuilt by ExplodeTileViaBooster before CollectAndConsumeCandies consumes it.
      explosionInfoList.Clear();

      SetGameBoardState(EGameBoardState.Match_ExplodeTiles);

      List<GameObject> explodingTiles = new List<GameObject>();

      foreach ( GameObject tile in explodedTiles )
      {
        explodingTiles.AddRange(ExplodeTileViaBooster(tile, destroyNeighbouringSpecialBlocks, explosionMode));
      }

      // The special made by createTile is fired through its OnTapped; tiles in its blast are
      // exploded with the same booster rules.
      if ( createTile != null )
      {
        GameObject specialBlock = createTile();
        if ( specialBlock.GetComponent<StripedCandy>() )
        {
          specialBlock.GetComponent<StripedCandy>().OnTapped(this, delegate ( List<GameObject> result ) {
            // explode the special's blast into the list of exploded tiles
            result.ForEach( t => explodingTiles.AddRange( ExplodeTileViaBooster( t, destroyNeighbouringSpecialBlocks, explosionMode ) ) );
          } );
        }
        if ( specialBlock.GetComponent<ColorBomb>() )
        {
          specialBlock.GetComponent<ColorBomb>().OnTapped(this, delegate ( List<GameObject> result ) {
            result.ForEach( t => explodingTiles.AddRange( ExplodeTileViaBooster( t, destroyNeighbouringSpecialBlocks, explosionMode ) ) );
          } );
        }
      }


      // CollectAndConsumeCandies moves to Match_ConsumeCandies, and from there the usual phases
      // run gravity and matching.
      ConsecutiveShuffleCount = 0;
      CollectAndConsumeCandies();
    }


    /// <summary>
    /// Booster version of ExplodeTiles: always shows effects, removes special blocks first and
    /// overlays when the mode is All or no special block went, appends candies to explosionInfoList
    /// and returns the candy objects.
    /// </summary>
    public List<GameObject> ExplodeTileViaBooster(GameObject tile, bool destroyNeighbouringSpecialBlocks, ExplosionMode explosionMode = ExplosionMode.Layering)
    {
      List<GameObject> explodedCandies = new List<GameObject>();

      List<GameObject> explodedTiles = new List<GameObject>();
      ExplodeTileRecursive(tile, explodedTiles);
      int scoreAdd = 0;

      foreach ( GameObject explodedTile in explodedTiles )
      {
        int idx = tiles.FindIndex( x => x == explodedTile );

        if ( idx != -1 )
        {
          var boardTile = explodedTile.GetComponent<Tile>();
          boardTile.ShowExplosionFx( fxPool );

          scoreAdd += gameConfig.GetTileScore( explodedTile.GetComponent<Tile>() );

          bool specialBlockDestroyed = DestroySpecialBlocks( explodedTile, destroyNeighbouringSpecialBlocks );
          if ( explosionMode == ExplosionMode.All || !specialBlockDestroyed ) {
            DestroyElements( explodedTile, explosionMode );
          }

          Candy candy = explodedTile.GetComponent<Candy>();
          if ( candy != null || boardTile.destructable )
          {
            explodedTile.GetComponent<PooledObject>().pool.ReturnObject(explodedTile);
            tiles[ idx ] = null;

            if( candy != null ){
              CandyColor color = candy.color;
              explodedCandies.Add( explodedTile );
              explosionInfoList.Add( new Exploding( color, explodedTile.transform.position ) );
            }
          }
        }
      }

      UpdateScore( scoreAdd );
      return explodedCandies;
    }

    /// <summary>
    /// Removes a single tile without chain reactions, skipping collectables and indestructible
    /// tiles: records it in the game state, scores it, removes one overlay layer and frees the
    /// cell.
    /// </summary>
    public void ExplodeTileNonRecursive(GameObject tile)
    {
      if ( tile != null )
      {
        if ( tile.GetComponent<Collectable>() != null )
        {
          return;
        }

        if ( tile.GetComponent<Tile>()!= null && !tile.GetComponent<Tile>().destructable )
        {
          return;
        }

        int idx = tiles.FindIndex( x => x == tile );

        if ( idx != -1 )
        {
          tile.GetComponent<Tile>().ShowExplosionFx( fxPool );

          tile.GetComponent<Tile>().UpdateGameState( gameState );

          UpdateScore( gameConfig.GetTileScore( tile.GetComponent<Tile>() ) );

          DestroyElements( tile, ExplosionMode.Layering );

          tile.GetComponent<PooledObject>().pool.ReturnObject(tile);
          tiles[ idx ] = null;

          // When no chocolate is left the game state is marked.
          if ( tiles.FindAll( t => t != null && t.GetComponent<Chocolate>() != null ).Count == 0 )
          {
            gameState.destroyedAllChocolates = true;
          }
        }
      }
    }

    /// <summary>
    /// Depth-first walk: the tile's Explode returns the cells it hits, and each unvisited
    /// destructable tile or collectable among them is exploded in turn. The visited list stops
    /// loops between tiles that hit each other.
    /// </summary>
    void ExplodeTileRecursive(GameObject tile, List<GameObject> explodedTiles, bool mock = false)
    {
      if ( tile != null && tile.GetComponent<Tile>()!= null )
      {
        bool activeState = tile.activeSelf;
        // In mock mode the tile is inactive during Explode and its active state is restored right
        // after.
        if ( mock ) 
        {
          tile.SetActive( false );
        }

        List<GameObject> neighbours = tile.GetComponent<Tile>().Explode();

        if ( mock )
        {
          tile.SetActive( activeState );
        }

        explodedTiles.Add(tile);

        foreach (GameObject neighbour in neighbours)
        {
          if(neighbour != null && neighbour.GetComponent<Tile>()!= null && !explodedTiles.Contains(neighbour))
          {
            if(neighbour.GetComponent<Tile>().destructable || neighbour.GetComponent<Collectable>() )
            {
              ExplodeTileRecursive(neighbour, explodedTiles, mock);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes one overlay from a cell (honey, syrup or ice), updating level data at once. The
    /// checks run in order and each reads the value left by the one before, so a Syrup2 cell in
    /// layering mode drops to Syrup1 without being stripped again by the earlier Syrup1 check. The
    /// overlay object returns to its pool at once or after flying to its goal display.
    /// </summary>
    public void DestroyElements(GameObject tile, ExplosionMode explosionMode = ExplosionMode.Layering)
    {
      if ( tile == null )
      {
        return;
      }

      var t = tile.GetComponent<Tile>();
      // The cell comes from the tile's own coordinates, which gravity only updates when the tile's
      // chain finishes.
      int idx = GetIndex( t.x, t.y );

      bool doGoalUIAnim = true;
      GoalUI goalUI = null;
      Action onDestroyed = null;

      if ( idx != -1 && level.tiles[ idx ] != null && level.tiles[ idx ].elementType == ElementType.Honey )
      {
        level.tiles[ idx ].elementType = ElementType.None;
        fxPool.GetElementExplosion( ElementType.Honey ).GetObject().transform.position = tilePositions[ idx ];

        goalUI = matchGameScreen.GetGoalUI( ElementType.Honey );
        // Counting happens when the object is removed, so with a goal display it counts after the
        // flight.
        onDestroyed = () =>
          {
            if ( honeys[ idx ] != null )
            {
              honeys[ idx ].GetComponent<PooledObject>().pool.ReturnObject(honeys[ idx ].gameObject);
              honeys[ idx ] = null;
              gameState.AddElement( ElementType.Honey );
            }
          };

        if ( goalUI )
        {
          // Only the first overlay removed in this call plays the goal punch animation.
          CollectForGoals( honeys[ idx ], goalUI, () => onDestroyed(), 0f, doGoalUIAnim );
          doGoalUIAnim = false;
        }
        else
        {
          onDestroyed();
        }
      }

      if ( idx != -1 && level.tiles[ idx ] != null && level.tiles[ idx ].elementType == ElementType.Syrup1 )
      {
        level.tiles[ idx ].elementType = ElementType.None;
        fxPool.GetElementExplosion( ElementType.Syrup1 ).GetObject().transform.position = tilePositions[ idx ];
        Singleton<AudioManager>.Instance.Events.gameplaySFX.brickDestroy.Play();

        goalUI = matchGameScreen.GetGoalUI( ElementType.Syrup1 );
        onDestroyed = () =>
          {
            if ( syrups1[ idx ] != null )
            {
              syrups1[ idx ].GetComponent<PooledObject>().pool.ReturnObject(syrups1[ idx ].gameObject);
              syrups1[ idx ] = null;
              gameState.AddElement( ElementType.Syrup1 );
            }
          };

        if ( goalUI )
        {
          CollectForGoals( syrups1[ idx ], goalUI, () => onDestroyed(), 0f, doGoalUIAnim );
          doGoalUIAnim = false;
        }
        else
        {
          onDestroyed();
        }
      }

      if ( idx != -1 && level.tiles[ idx ] != null && level.tiles[ idx ].elementType == ElementType.Syrup2 )
      {
        // Layering turns Syrup2 into Syrup1; All clears both layers.
        level.tiles[ idx ].elementType = explosionMode == ExplosionMode.All ? ElementType.None : ElementType.Syrup1;
        fxPool.GetElementExplosion( ElementType.Syrup2 ).GetObject().transform.position = tilePositions[ idx ];
        Singleton<AudioManager>.Instance.Events.gameplaySFX.brickDestroy.Play();

        GameObject syrup = null;
        // In layering mode a Syrup1 object is placed at once, but it only enters syrups1 when
        // onDestroyed runs.
        if ( explosionMode == ExplosionMode.Layering )
        {
          syrup = tilePool.syrup1Pool.GetObject();
          syrup.transform.position = syrups2[ idx ].transform.position;
          syrup.GetComponent<SpriteRenderer>().sortingOrder = -1;
        }

        goalUI = matchGameScreen.GetGoalUI( ElementType.Syrup2 );
        onDestroyed = () =>
          {
            if ( syrups2[ idx ] != null )
            {
              syrups2[ idx ].GetComponent<PooledObject>().pool.ReturnObject(syrups2[ idx ].gameObject);
              syrups2[ idx ] = null;
              gameState.AddElement( ElementType.Syrup2 );

              if ( explosionMode == ExplosionMode.Layering )
              {
                syrups1[ idx ] = syrup;
              }
              else
              {
                gameState.AddElement( ElementType.Syrup1 );

                goalUI = matchGameScreen.GetGoalUI( ElementType.Syrup1 );
                goalUI.UpdateGoalUI( gameState );
              }

            }
          };

        if ( goalUI )
        {
          CollectForGoals( syrups2[ idx ], goalUI, () => onDestroyed(), 0f, doGoalUIAnim );
          doGoalUIAnim = false;
        }
        else
        {
          onDestroyed();
        }
      }

      if ( idx != -1 && level.tiles[ idx ] != null && level.tiles[ idx ].elementType == ElementType.Ice )
      {
        level.tiles[ idx ].elementType = ElementType.None;
        fxPool.GetElementExplosion( ElementType.Ice ).GetObject().transform.position = tilePositions[ idx ];
        Singleton<AudioManager>.Instance.Events.gameplaySFX.iceBrickDestroy.Play();

        goalUI = matchGameScreen.GetGoalUI( ElementType.Ice );
        onDestroyed = () =>
          {
            if ( ices[ idx ] != null )
            {
              ices[ idx ].GetComponent<PooledObject>().pool.ReturnObject(ices[ idx ].gameObject);
              ices[ idx ] = null;
              gameState.AddElement( ElementType.Ice );
            }
          };

        if ( goalUI )
        {
          CollectForGoals( ices[ idx ], goalUI, () => onDestroyed(), 0f, doGoalUIAnim );
          doGoalUIAnim = false;
        }
        else
        {
          onDestroyed();
        }
      }
    }

    /// <summary>
    /// Layered removal for one tile: special blocks first; only if none was destroyed on the tile's
    /// own cell does an overlay layer go.
    /// </summary>
    void DestroyLayer(GameObject tile, bool destroyNeighbouringSpecialBlocks)
    {
      if ( tile == null )
      {
        return;
      }

      bool specialBlockDestroyed = DestroySpecialBlocks( tile, destroyNeighbouringSpecialBlocks );
      if ( !specialBlockDestroyed )
      {
        DestroyElements( tile, ExplosionMode.Layering );
      }
    }

    /// <summary>
    /// Destroys the special block on the tile and, when asked, on its four orthogonal neighbours.
    /// Neighbours are destroyed but do not affect the result, which says only whether the tile's
    /// own cell had one. Afterwards marks the game state if no chocolate is left.
    /// </summary>
    bool DestroySpecialBlocks(GameObject tile, bool destroyNeighbouringSpecialBlocks)
    {
      bool doOnceGoalUIAnim = true;

      if ( destroyNeighbouringSpecialBlocks )
      {
        int col = tile.GetComponent<Tile>().x;
        int row = tile.GetComponent<Tile>().y;
        GameObject leftTile = GetTile(col - 1, row);
        GameObject rightTile = GetTile(col + 1, row);
        GameObject topTile = GetTile(col, row + 1);
        GameObject bottomTile = GetTile(col, row - 1);

        List<GameObject> neighbours = new List<GameObject>();
        neighbours.Add(leftTile);
        neighbours.Add(rightTile);
        neighbours.Add(topTile);
        neighbours.Add(bottomTile);

        // Only the first block handled plays the goal punch animation.
        foreach ( GameObject neighbour in neighbours )
        {
          DestroySpecialBlocksInternal( neighbour, doOnceGoalUIAnim );
          doOnceGoalUIAnim = false;
        }
      }
      bool result = DestroySpecialBlocksInternal( tile, doOnceGoalUIAnim );
      doOnceGoalUIAnim = false;

      if ( tiles.FindAll( t => t != null && t.GetComponent<Chocolate>() != null ).Count == 0 )
      {
        gameState.destroyedAllChocolates = true;
      }

      return result;
    }

    /// <summary>
    /// Removes a destructable special block: its cell is emptied, an effect plays, and it is
    /// counted and pooled now or after flying to its goal display. A destroyed chocolate sets
    /// explodedChocolate, which stops chocolate spreading this move.
    /// </summary>
    public bool DestroySpecialBlocksInternal( GameObject tile, bool doGoalUIAnim )
    {
      bool specialBlockDestroyed = false;

      if ( tile != null && tile.GetComponent<SpecialBlock>() != null && tile.GetComponent<SpecialBlock>().destructable )
      {
        var specialBlock = tile.GetComponent<SpecialBlock>();

        int idx = tiles.FindIndex( t => t == tile );

        if ( idx != -1 )
        {
          tiles[ idx ] = null;
          var specialBlockType = specialBlock.GetBlockType();

          fxPool.GetSpecialBlockExplosion( specialBlockType ).GetObject().transform.position = tile.transform.position;

          GoalUI goalUI = matchGameScreen.GetGoalUI( specialBlockType );

          Action action = () =>
            {
              gameState.AddSpecialBlock( specialBlockType );
              tile.GetComponent<PooledObject>().pool.ReturnObject(tile);
            };

          if ( goalUI )
          {
            CollectForGoals( tile, goalUI, action, 0f, doGoalUIAnim );
          }
          else
          {
            action();
          }

          specialBlockDestroyed = true;
        }

        specialBlock.PlayDestroyedAudio();

        if ( tile.GetComponent<Chocolate>() != null )
        {
          explodedChocolate = true;
        }
      }

      return specialBlockDestroyed;
    }

    /// <summary>
    /// Orthogonal neighbours of a cell holding a candy of the given colour, skipping ignored
    /// indices.
    /// </summary>
    List<GameObject> FindColoredCandiesAdjacent(CandyColor color, int tileIndex, List<int> ignoreIndices = null)
    {
      int stride = level.width;
      int boardSize = level.height * level.width;

      List<GameObject> results = new List<GameObject>();

      // The modulo test stops row wrap-around: on width 9, index 9 is column 0 of row 1 and 9 % 9
      // - 1 = -1, so index 8 at the end of row 0 is not taken as its left neighbour.
      if ( tileIndex % stride - 1 >= 0 )
      {
        int indexLeft = tileIndex - 1;
        if ( ignoreIndices == null || !ignoreIndices.Contains( indexLeft ) )
        {
          GameObject leftTile = GetTile( indexLeft );
          if ( leftTile != null && leftTile.GetComponent<Candy>() != null && leftTile.GetComponent<Candy>().color == color )
          {
            results.Add( leftTile );
          }
        }
      }

      if ( tileIndex - stride >= 0 )
      {
        int indexTop = tileIndex - stride;
        if ( ignoreIndices == null || !ignoreIndices.Contains( indexTop ) )
        {
          GameObject topTile = GetTile( indexTop );
          if ( topTile != null && topTile.GetComponent<Candy>() != null && topTile.GetComponent<Candy>().color == color )
          {
            results.Add( topTile );
          }
        }
      }

      if ( tileIndex % stride + 1 < stride )
      {
        int indexRight = tileIndex + 1;
        if ( ignoreIndices == null || !ignoreIndices.Contains( indexRight ) )
        {
          GameObject rightTile = GetTile( indexRight );
          if ( rightTile != null && rightTile.GetComponent<Candy>() != null && rightTile.GetComponent<Candy>().color == color )
          {
            results.Add( rightTile );
          }
        }
      }

      if ( tileIndex + stride < boardSize )
      {
        int indexBottom = tileIndex + stride;
        if ( ignoreIndices == null || !ignoreIndices.Contains( indexBottom ) )
        {
          GameObject bottomTile = GetTile( indexBottom );
          if ( bottomTile != null && bottomTile.GetComponent<Candy>() != null && bottomTile.GetComponent<Candy>().color == color )
          {
            results.Add( bottomTile );
          }
        }
      }

      return results;
    }

    // Finds all matching tiles adjacent to the given tile index that make a straight line.
    List<GameObject> FindColoredCandiesToHighlight( CandyColor color, int tileIndex, List<int> ignoreIndices = null )
    {
      // Walks left, right, up and down from the cell while candies keep the colour, stopping at
      // ignored indices. A direction pair only counts if it yields at least two candies, enough to
      // make three with the candy moved in.
      int stride = level.width;
      int boardSize = level.height * level.width;

      List<GameObject> results = new List<GameObject>();
      List<GameObject> resultsHoriz = new List<GameObject>();
      List<GameObject> resultsVert = new List<GameObject>();

      int index = tileIndex;
      for ( int col = tileIndex % stride - 1; col >= 0; col -- )
      {
        index --;
        if ( ignoreIndices != null && ignoreIndices.Contains( index ) )
        {
          break;
        }

        GameObject leftTile = GetTile( index );
        if ( leftTile == null || leftTile.GetComponent<Candy>() == null || leftTile.GetComponent<Candy>().color != color )
        {
          break;
        }

        resultsHoriz.Add( leftTile );
      }

      index = tileIndex;
      for ( int col = tileIndex % stride + 1; col < stride; col++ )
      {
        index ++;
        if ( ignoreIndices != null && ignoreIndices.Contains( index ) )
        {
          break;
        }

        GameObject rightTile = GetTile( index );
        if ( rightTile == null || rightTile.GetComponent<Candy>() == null || rightTile.GetComponent<Candy>().color != color )
        {
          break;
        }

        resultsHoriz.Add( rightTile );
      }

      // Example: one red to the left and one to the right make two, so both are highlighted; a
      // single red to the left alone is dropped.
      if( resultsHoriz.Count >= 2 )
      {
        results.AddRange(resultsHoriz);
      }


      index = tileIndex;
      for ( int col = tileIndex - stride; col >= 0; col -= stride )
      {
        index -= stride;
        if ( ignoreIndices != null && ignoreIndices.Contains( index ) )
        {
          break;
        }

        GameObject topTile = GetTile( index );
        if ( topTile == null || topTile.GetComponent<Candy>() == null || topTile.GetComponent<Candy>().color != color )
        {
          break;
        }

        resultsVert.Add( topTile );
      }
      index = tileIndex;
      for ( int col = tileIndex + stride; col < boardSize; col += stride )
      {
        index += stride;
        if ( ignoreIndices != null && ignoreIndices.Contains( index ) )
        {
          break;
        }

        GameObject bottomTile = GetTile( index );
        if ( bottomTile == null || bottomTile.GetComponent<Candy>() == null || bottomTile.GetComponent<Candy>().color != color )
        {
          break;
        }

        resultsVert.Add( bottomTile );
      }

      if( resultsVert.Count >= 2 )
      {
        results.AddRange(resultsVert);
      }


      return results;
    }

    void DetectPossibleSwaps()
    {
      swapsDetector.Detect(this);
    }

    // returns whether or not a match was found
    bool HandleMatches(bool isPlayerMatch, bool fromBooster = false, bool forcedResolution = false)
    {
      // Looks for matches on the settled board. Aggregated shapes win, and single lines sharing
      // any tile with them are dropped; without shapes, vertical lines sharing a tile with a
      // horizontal one are dropped. A match or forced resolution starts the explode animation and
      // returns true; otherwise the cascade chain ends and the move wraps up. Booster moves turn
      // off chocolate spreading here.
      expandChocolate &= !fromBooster;

      matches.Clear();

      List<Match> horizontalMatches = horizontalMatchDetector.DetectMatches(this);
      List<Match> verticalMatches = verticalMatchDetector.DetectMatches(this);
      List<Match> aggregatedMatches = matchAggregator.DetectMatches(this, horizontalMatches, verticalMatches);

      if(aggregatedMatches.Count > 0) {
        matches.AddRange(aggregatedMatches);

        foreach(Match horizontalMatch in horizontalMatches) {
          bool foundMatch = false;

          foreach(Match aggregatedMatch in aggregatedMatches) {
            GameObject sharedTile = horizontalMatch.tiles.Find(x => {
                return aggregatedMatch.tiles.Contains(x);
              });

            if(sharedTile != null) {
              foundMatch = true;
              break;
            }
          }

          if(!foundMatch) {
            matches.Add(horizontalMatch);
          }
        }

        foreach(Match verticalMatch in verticalMatches) {
          bool foundMatch = false;

          foreach(Match aggregatedMatch in aggregatedMatches) {
            GameObject sharedTile = verticalMatch.tiles.Find(x => {
              return aggregatedMatch.tiles.Contains(x);
            });

            if(sharedTile != null) {
              foundMatch = true;
              break;
            }
          }

          if(!foundMatch) {
            matches.Add(verticalMatch);
          }
        }
      }
      else if(horizontalMatches.Count > 0) {
        matches.AddRange(horizontalMatches);

        foreach(Match verticalMatch in verticalMatches) {
          bool foundMatch = false;

          foreach(Match horizontalMatch in horizontalMatches) {
            GameObject sharedTile = verticalMatch.tiles.Find(x => {
              return horizontalMatch.tiles.Contains(x);
            });

            if(sharedTile != null) {
              foundMatch = true;
              break;
            }
          }

          if(!foundMatch) {
            matches.Add(verticalMatch);
          }
        }
      }
      else {
        matches.AddRange(horizontalMatches);
        matches.AddRange(verticalMatches);
      }

      // forcedResolution goes on to AnimateMatchedTiles even with an empty list, so gravity still
      // runs after collectables left.
      if( matches.Count > 0 || forcedResolution ) {
        ConsecutiveShuffleCount = 0;
        AnimateMatchedTiles( matches );
        return true;
      }

      // The chain length picks the compliment before it is reset.
      DisplayComplimentText(consecutiveCascades);
      consecutiveCascades = 0;

      StartWrapUpPhase();
      return false;
    }

    /// <summary>
    /// Explodes the matched tiles, plays sounds by match size, creates wrapped candies for
    /// 4-matches and colour bombs for 5+ when tuning allows, then updates the cascade count.
    /// </summary>
    void ExplodeMatches(List<Match> matches, bool isPlayerMatch, bool fromBooster)
    {
      explosionInfoList.Clear();

      foreach ( Match match in matches )
      {
        // Ordinary matches also destroy special blocks next to their tiles; SpecialCandy matches
        // (combos and taps) do not, and create no new specials.
        bool specialCandyExplode = match.type != MatchType.SpecialCandy;

        foreach ( GameObject tile in match.tiles )
        {
          // Each tile's blast adds its candies to explosionInfoList for CollectAndConsumeCandies.
          explosionInfoList.AddRange( ExplodeTile( tile, specialCandyExplode, didAnySpecialCandyExplode ) );
        }

        // Threes only sound for player moves; fours and longer always play their own sound.
        if ( match.tiles.Count >= 3 )
        {
          switch ( match.tiles.Count )
          {
            case 3:
              {
                if ( isPlayerMatch )
                {
                  Singleton<AudioManager>.Instance.Events.gameplaySFX.gemMatchedReg.Play();
                }
              }
              break;

            case 4:
              {
                Singleton<AudioManager>.Instance.Events.gameplaySFX.gemMatchedBomb.Play();
              }
              break;

              // 5+
            default:
              {
                Singleton<AudioManager>.Instance.Events.gameplaySFX.gemMatchedTank.Play();
              }
              break;
          }
        }

        if ( Tuning.game.spawnSpecialsOnMatch && specialCandyExplode )
        {
          bool shouldSpawnRandomTile = false;

          // After a player swap the special appears at whichever swapped tile is in the match;
          // otherwise at the cell chosen earlier by PresentMatchExplosions, with that tile's
          // colour.
          if ( match.tiles.Count >= 5 )
          {
            if ( isPlayerMatch )
            {
              if ( match.tiles.Contains( lastSelectedTile ) )
              {
                CreateColorBomb( lastSelectedTileX, lastSelectedTileY, lastSelectedCandyColor );
              }
              else if ( match.tiles.Contains( lastOtherSelectedTile ) )
              {
                CreateColorBomb( lastOtherSelectedTileX, lastOtherSelectedTileY, lastOtherSelectedCandyColor );
              }
              else
              {
                shouldSpawnRandomTile = true;
              }
            }
            else
            {
              shouldSpawnRandomTile = true;
            }

            if ( shouldSpawnRandomTile )
            {
              int index = randomIndices[ match ];
              var coords = match.indices[ index ];

              // The chosen tile was exploded above; its Candy component still gives the colour.
              var candyColor = randomTiles[ match ].GetComponent<Candy>().color;
              CreateColorBomb( coords.x, coords.y, candyColor );
            }
          }
          else if ( match.tiles.Count >= 4 )
          {
            bool randomTileSpawn = false;
            if ( isPlayerMatch )
            {
              if ( match.tiles.Contains(lastSelectedTile) )
              {
                CreateWrappedTile( lastSelectedTileX, lastSelectedTileY, lastSelectedCandyColor );
              }
              else if ( match.tiles.Contains(lastOtherSelectedTile) )
              {
                CreateWrappedTile( lastOtherSelectedTileX, lastOtherSelectedTileY, lastOtherSelectedCandyColor );
              }
              else
              {
                randomTileSpawn = true;
              }
            }
            else
            {
              randomTileSpawn = true;
            }

            if ( randomTileSpawn )
            {
              int index = randomIndices[ match ];
              var coords = match.indices[ index ];

              var candyColor = randomTiles[ match ].GetComponent<Candy>().color;
              CreateWrappedTile( coords.x, coords.y, candyColor );
            }
          }
        }
      }

      if ( explodeMonsterPartTiles.Count > 0 )
      {
        foreach ( GameObject tile in explodeMonsterPartTiles )
        {
          ExplodeTile( tile, false );
        }
        explodeMonsterPartTiles.Clear();
      }

      // A player move restarts the count and each automatic cascade adds one. The chain sound's
      // step is capped: cascade 1 uses 0 and cascade 6 uses 4.
      consecutiveCascades = isPlayerMatch ? 0 : (consecutiveCascades+1);
      if(consecutiveCascades>0) {
        Singleton<AudioManager>.Instance.Events.gameplaySFX.gemMatchedChain.Play("MatchChain", Math.Min(4, consecutiveCascades-1));
      }
    }

    /// <summary>
    /// Timer presentation: callers raise numTilesPresenting before starting it, and it raises the
    /// matching event after the delay.
    /// </summary>
    IEnumerator RaiseTilePresentationCompleteEvent(float delay)
    {
      yield return BetterCoroutines.WaitForSeconds(delay);

      EventManager.Raise(new TilePresentationCompleteEvent());
    }

    /// <summary>
    /// Starts the explode phase: plays the match animation, gathers 4+ matches toward their special
    /// cell and adds a timer for matchHighlightTime. When the timer and gather moves are done,
    /// OnTilePresentationComplete explodes the matches.
    /// </summary>
    void AnimateMatchedTiles(List<Match> matches)
    {
      SetGameBoardState(EGameBoardState.Match_ExplodeTiles);

      float delay = 0f;
      string trigger = string.Empty;

      foreach ( var match in matches )
      {
        // Threes and special-candy matches play Matched; other matches play Highlighted.
        trigger = (match.tiles.Count == 3 || match.type == MatchType.SpecialCandy) ? "Matched" : "Highlighted";

        foreach ( var tile in match.tiles )
        {
          if ( tile.GetComponent<Candy>() != null &&
               tile.GetComponent<Animator>() != null )
            tile.GetComponent<Animator>().SetTrigger( trigger );
        }
      }

      if ( matches.Count > 0 )
      {
        candyScalingEnabled = true;

        delay += Tuning.game.matchHighlightTime;
      }

      // Cleared before PresentMatchExplosions picks new cells, so old matches leave no entries.
      randomIndices.Clear();
      randomTiles.Clear();
      PresentMatchExplosions( matches, delay );

      ++numTilesPresenting;
      BetterCoroutines.Start(RaiseTilePresentationCompleteEvent(delay));
    }

    /// <summary>
    /// For each 4+ ordinary match, picks the gather point (the swapped tile in it, or a random tile
    /// remembered for ExplodeMatches) and queues a move of every tile there after the delay.
    /// </summary>
    void PresentMatchExplosions(List<Match> matches, float delay = 0)
    {
      if ( matches.Count > 0 )
      {
        candyScalingEnabled = true;
      }

      foreach ( var match in matches )
      {
        if ( match.tiles.Count >= 4 && match.type != MatchType.SpecialCandy )
        {
          Vector3 explosionPos = Vector2.zero;
          bool randomTileSpawn = false;
          if ( isPlayerMatch )
          {
            if ( lastSelectedTile != null && match.tiles.Contains(lastSelectedTile) )
            {
              explosionPos = lastSelectedTile.transform.position;
            }
            else if ( lastOtherSelectedTile != null && match.tiles.Contains(lastOtherSelectedTile) )
            {
              explosionPos = lastOtherSelectedTile.transform.position;
            }
            else
            {
              randomTileSpawn = true;
            }
          }
          else
          {
            randomTileSpawn = true;
          }

          if ( randomTileSpawn )
          {
            int index = rng.Next(0, match.tiles.Count);
            randomIndices.Add(match, index);

            var randomTile = match.tiles[ index ];
            randomTiles.Add(match, randomTile);
            explosionPos = randomTile.transform.position;
          }

          foreach ( var tile in match.tiles )
          {
            TileTransition moveTilePresentation = new TileTransition(tile, explosionPos, Tuning.game.matchHighlightTime, defaultTilePresentationCompletionCallback, Ease.Linear, delay);
            pendingTilePresentations.Add(moveTilePresentation);
          }
        }
      }

      // With nothing queued an extra timer is started.
      if ( pendingTilePresentations.Count == 0)
      {
        ++numTilesPresenting;
        BetterCoroutines.Start(RaiseTilePresentationCompleteEvent(delay));
      }
    }

    /// <summary>
    /// Shows a compliment and voice for chains of 1 to 6 cascades; other counts show nothing.
    /// </summary>
    void DisplayComplimentText( int consecutiveCascades )
    {
      switch ( consecutiveCascades )
      {
        case 1:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Good ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level1Voice.Play();
            }
          }
          break;

        case 2:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Super ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level2Voice.Play();
            }
          }
          break;

        case 3:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Healthy ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level3Voice.Play();
            }
          }
          break;

        case 4:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Clinical ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level4Voice.Play();
            }
          }

          break;

        case 5:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Surgical ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level5Voice.Play();
            }
          }
          break;

        case 6:
          {
            if ( matchGameScreen.ShowComplimentText( ComplimentType.Brilliant ) )
            {
              Singleton<AudioManager>.Instance.Events.gameplaySFX.level6Voice.Play();
            }
          }
          break;
      }
    }

    void ApplyGravity( float delay )
    {
      ApplyGravityInternal( delay );
    }

    /// <summary>
    /// For each column the lowest non-hole cell is checked; a collectable there leaves the board,
    /// its cell is emptied and its on-board count lowered.
    /// </summary>
    List<Tile> GetCollectablesToDestroy()
    {
      List<Tile> collectables = new List<Tile>();


      for ( int col = 0; col < level.width; col++ )
      {
        GameObject tile = null;
        int index = 0;
        for ( int row = level.height - 1; row >= 0; row-- )
        {
          index = col + row * level.width;
          if ( !(level.tiles[ index ] is HoleTile) )
          {
            tile = tiles[ index ];
            break;
          }
        }

        if ( tile != null && tile.GetComponent<Collectable>() != null )
        {
          collectables.Add(tile.GetComponent<Tile>());

          CollectableType type = tile.GetComponent<Collectable>().type;
          collectablesOnBoard[ type ]--;

          tiles[ index ] = null;
        }
      }

      return collectables;
    }

    /// <summary>
    /// Flies an object to a goal display with a scale pulse, then plays its highlight, runs
    /// onCollected and refreshes the goal. With doGoalUIAnim the goal icon also punches after the
    /// pulse.
    /// </summary>
    void CollectForGoals( GameObject tile, GoalUI goalUI, Action onCollected = null, float delay = 0f,
                                     bool doGoalUIAnim = false )
    {
      tile.transform.DOMove( goalUI.transform.position + new Vector3( 0.5f, -0.5f ), Tuning.game.goalCollectingTime ).SetEase( Ease.OutSine ).SetDelay( delay ).
        OnComplete( () =>
        {
          if ( tile.GetComponent<Animator>() != null )
          {
            tile.GetComponent<Animator>().SetTrigger("Highlighted");
          }

          if ( onCollected != null )
          {
            onCollected();
          }
          goalUI.UpdateGoalUI(gameState);
        } );

      Sequence s = DOTween.Sequence();
      s.SetDelay( delay );
      float targetTime = Tuning.game.goalCollectingTime / 2;

      s.Append( tile.transform.DOScale( Tuning.game.goalMoveMaxScale, targetTime ) );
      s.Append( tile.transform.DOScale( 1f, targetTime ) );

      if( doGoalUIAnim )
      {
        s.Append( goalUI.GetImageTransform().DOPunchScale( Vector3.one * Tuning.game.goalTargetPunchScale, Tuning.game.goalTargetPunchTime ) );
        s.Append( goalUI.GetImageTransform().DOScale( 1f, 0.1f ) );
      }
    }

    /// <summary>
    /// One chain per tile for the whole gravity pass, created on the tile's first move with
    /// gravityDuration, InQuad and the phase delay.
    /// </summary>
    ChainedTileTransition GetOrCreateChainedTileTransition(hhDictionary<GameObject, ChainedTileTransition> transitions, GameObject tile, float delay)
    {
      if(!transitions.ContainsKey(tile)) {
        transitions.Add(tile, new ChainedTileTransition(Tuning.game.gravityDuration, Ease.InQuad, delay)); }

      return transitions[tile];
    }

    /// <summary>
    /// Appends one step; the callback replaces the chain's previous one, so the last step's
    /// callback runs and sets the tile's final coordinates.
    /// </summary>
    void CreateAndAddChainedTransition(ChainedTileTransition ctt, GameObject tile, Vector3 targetPos, TweenCallback callback)
    {
      TileTransition tt = new TileTransition(tile, targetPos, Ease.InQuad);
      ctt.AddTransition(tt);
      ctt.SetCompletionCallback(callback);
    }

    void DebugLogBoardState(string header = null)
    {
    }

    /// <summary>
    /// Orders columns for the diagonal pass: columns with vertical movement first, from the middle
    /// of that list outward, then the rest from the board centre outward. Example on width 9 with
    /// moved columns [1,3,4,6]: 4, 3, 6, 1, then 5, 2, 7, 0, 8.
    /// </summary>
    void BuildPriorityColumnIndices(List<int> columnIndices, HashSet<int> columnIndicesHash, List<int> missingColumnIndices, List<int> columnPriorities)
    {
      columnPriorities.Clear();

      int x = -1;
      // add indices that had vertical moving in spiral pattern
      if( columnIndices.Count > 0 ) {
        x = columnIndices.Count / 2;
        columnPriorities.Add(columnIndices[x]);
      }

      for ( int n = 1; n < columnIndices.Count; n++ )
      {
        int xL = x - n;
        if ( xL >= 0 )
          columnPriorities.Add( columnIndices[ xL ] );
        int xR = x + n;
        if ( xR < columnIndices.Count )
          columnPriorities.Add( columnIndices[ xR ] );
      }

      missingColumnIndices.Clear();

      // find indices that needs some additional gravity
      x = level.width / 2;
      if ( !columnIndicesHash.Contains(x) )
        columnPriorities.Add(x);

      for ( int n = 1; n < level.width; n++ )
      {
        int xL = x - n;
        if ( xL >= 0 && !columnIndicesHash.Contains(xL) )
        {
          columnPriorities.Add(xL);
        }
        int xR = x + n;
        if ( xR < level.width && !columnIndicesHash.Contains(xR) )
        {
          columnPriorities.Add(xR);
        }
      }
    }

    /// <summary>
    /// Settles the board in the grid at once and queues one chained animation per moved tile. Each
    /// round, movable tiles fall straight down to the lowest free cell, empty top cells get new
    /// tiles from above, then rows are checked for diagonal slides. After the first row with a
    /// slide the round restarts; it ends when a diagonal pass moves nothing.
    /// </summary>
    void ApplyGravityInternal( float delay )
    {
      bool fallingSoundPlayed = false;
      // for tweening the entire filling positions
      hhDictionary<GameObject, ChainedTileTransition> transitions = new hhDictionary<GameObject, ChainedTileTransition>();

      // temporary structure for the optimized gravity
      List<int> columnIndices = new List<int>();
      HashSet<int> columnIndicesHash = new HashSet<int>();
      List<int> missingColumnIndices = new List<int>();
      List<int> columnPriorities = new List<int>();

      // apply new gravity and fill
      // finish when no tile has been moved
      bool columnWasMoved = false;

      do
      {
        DebugLogBoardState("Start");
        columnIndices.Clear();
        columnIndicesHash.Clear();

        // Vertical fall
        for ( int col = 0; col < level.width; col++ )
        {
          // Rows are walked bottom-up so lower tiles have fallen before the ones above pick a
          // cell.
          for ( int row = level.height - 1; row >= 0; row-- )
          {
            GameObject topTile = GetTile( col, row );

            // Scanning down from the tile, the lowest empty non-hole cell wins; holes are passed
            // through and an immovable tile stops the search.
            if ( topTile != null && IsTileMovable( topTile ) )
            {
              int firstBottomOfColumnIndex = -1;

              // find first bottom empty tile
              for ( int bottomRowIndex = row; bottomRowIndex < level.height; bottomRowIndex++ )
              {
                int potentialDestinationIndex = col + bottomRowIndex * level.width;
                if ( tiles[ potentialDestinationIndex ] == null && !(level.tiles[ potentialDestinationIndex ] is HoleTile) )
                {
                  firstBottomOfColumnIndex = bottomRowIndex;
                }
                else if ( tiles[ potentialDestinationIndex ] != null && !IsTileMovable( tiles[ potentialDestinationIndex ] ) )
                {
                  break;
                }
              }

              if ( firstBottomOfColumnIndex != -1 )
              {
                int index = col + row * level.width;
                // The column is recorded for the diagonal ordering.
                if ( !columnIndicesHash.Contains(col) )
                {
                  columnIndices.Add(col);
                  columnIndicesHash.Add(col);
                }

                // Example: a tile in row 2 whose lowest free cell is row 5 moves 3 rows, to index
                // + 3 * width.
                int distance = firstBottomOfColumnIndex - row;
                int destinationIndex = index + distance * level.width;

                // existing candy tile needs to be moved
                tiles[ destinationIndex ] = topTile;
                ChainedTileTransition ttT = GetOrCreateChainedTileTransition(transitions, topTile, delay);

                // move tile
                var completeCallback = new TweenCallback(
                  () =>
                  {
                    // Tile coordinates are updated only when the chain finishes.
                    Tile boardTile = topTile.GetComponent<Tile>();
                    if ( boardTile != null )
                    {
                      boardTile.x = destinationIndex % level.width;
                      boardTile.y = destinationIndex / level.width;

                      if ( topTile.activeSelf && topTile.GetComponent<Animator>() != null )
                      {
                        topTile.GetComponent<Animator>().SetTrigger("Falling");

                        if ( !fallingSoundPlayed )
                        {
                          fallingSoundPlayed = true;
                        }
                      }
                    }

                    EventManager.Raise(new TilePresentationCompleteEvent());
                  });

                CreateAndAddChainedTransition(ttT, topTile, tilePositions[destinationIndex], completeCallback);

                tiles[ index ] = null;
              }
            }
          }
        }

        DebugLogBoardState("Post-Vertical");

        // spawn new tiles on top of empty
        for ( int col = 0; col < level.width; col++ )
        {
          // Counts empty cells from the top until an immovable tile; the count sets how high above
          // the board new tiles start.
          int empty = 0;
          // count empty tiles
          for ( int row = 0; row < level.height; row++ )
          {
            int cell = col + row * level.width;

            if ( tiles[ cell ] == null && !(level.tiles[ cell ] is HoleTile) )
              empty++;
            else if ( tiles[ cell ] != null && !IsTileMovable( tiles[ cell ] ) )
              break;
          }

          // New tiles fill empty cells from the top down, stopping at a special block.
          if ( empty > 0 )
          {
            for ( int row = 0; row < level.height; row++ )
            {
              int cell = col + row * level.width;
              bool isBlocked = level.tiles[ cell ] is HoleTile;

              if ( tiles[ cell ] != null && tiles[ cell ].GetComponent<SpecialBlock>() != null )
              {
                break;
              }

              if ( tiles[ cell ] == null && !isBlocked )
              {
                GameObject tile = CreateTile( col, row, true );
                ChainedTileTransition ttT = GetOrCreateChainedTileTransition(transitions, tile, delay);

                Vector3 bottomPos = tilePositions[ col ];
                Vector3 destination = tilePositions[ cell ];

                // Start height is the top row plus the empty cells still to fill. With three
                // empties the tiles for rows 0, 1 and 2 start 3, 2 and 1 cells above row 0, so
                // each falls the same distance and they arrive stacked.
                Vector3 pos = bottomPos;
                pos.y = tilePositions[ col ].y + empty*tileH;
                empty--;

                tile.transform.position = pos;

                TweenCallback mainCallback = () =>
                {
                  if ( tile.activeSelf && tile.GetComponent<Animator>() != null )
                  {
                    tile.GetComponent<Animator>().SetTrigger("Falling");
                  }

                  EventManager.Raise(new TilePresentationCompleteEvent());
                };

                CreateAndAddChainedTransition(ttT, tile, destination, mainCallback);

                // The new tile is in the grid at once, so the next round treats the cell as
                // filled.
                tiles[ cell ] = tile;
              }
            }
          }
        }

        DebugLogBoardState("Post-Empties");

        BuildPriorityColumnIndices(columnIndices, columnIndicesHash, missingColumnIndices, columnPriorities);

        // unstable blocks moving to the sides
        // iterate rows from bottom to top
        columnWasMoved = false;
        for ( int row = level.height-1; row >= 0; row-- )
        {
          // iterate all columns with found empty gaps
          foreach ( int col in columnPriorities )
          {
            GameObject topTile = GetTile( col, row );

            if ( topTile != null && IsTileMovable( topTile ) )
            {
              int topIndex = col + row * level.width;
              var coords = new Vector2Int(topIndex % level.width, topIndex / level.width);

              Vector2Int bottomLeft = new Vector2Int(coords.x-1, coords.y+1);
              Vector2Int bottomRight = new Vector2Int(coords.x+1, coords.y+1);

              int blIdx = bottomLeft.x + bottomLeft.y * level.width;
              int brIdx = bottomRight.x + bottomRight.y * level.width;

              // Coordinates are validated first, and && keeps out-of-range cells from indexing
              // level.tiles. Without it, column 0's bottom-left would be index -1 + (y+1) * width,
              // the last cell of the tile's own row.
              bool leftEmpty = GetIsValidCoordinate(bottomLeft) && GetTile(bottomLeft)==null && !(level.tiles[blIdx] is HoleTile);
              bool rightEmpty = GetIsValidCoordinate(bottomRight) && GetTile(bottomRight)==null && !(level.tiles[brIdx] is HoleTile);

              ChainedTileTransition cTT = null;
              if( leftEmpty || rightEmpty ) {
                cTT = GetOrCreateChainedTileTransition(transitions, topTile, delay);
              }

              // When both sides are free a coin flip picks one.
              if( leftEmpty && rightEmpty ) {
                int d = rng.Next(0, 2);
                leftEmpty = d==0;
                rightEmpty = d==1;
              }

              if ( leftEmpty )
              {
                // The grid is updated now; the tween plays later as part of the tile's chain.
                GameObject going = tiles[ topIndex ];
                tiles[ topIndex ] = null;

                int newIdx = blIdx;
                tiles[ newIdx ] = going;

                var completeCallback = new TweenCallback(
                  () =>
                  {
                    Tile boardTile = topTile.GetComponent<Tile>();
                    if ( boardTile != null )
                    {
                      boardTile.x = bottomLeft.x;
                      boardTile.y = bottomLeft.y;

                      if ( topTile.activeSelf && topTile.GetComponent<Animator>() != null )
                      {
                        topTile.GetComponent<Animator>().SetTrigger("Falling");

                        if ( !fallingSoundPlayed )
                        {
                          fallingSoundPlayed = true;
                        }
                      }
                    }

                    EventManager.Raise(new TilePresentationCompleteEvent());
                  });

                CreateAndAddChainedTransition(cTT, topTile, tilePositions[ newIdx ], completeCallback);

                columnWasMoved = true;
              }
              else if ( rightEmpty )
              {
                GameObject going = tiles[ topIndex ];
                tiles[ topIndex ] = null;

                int newIdx = brIdx;
                tiles[ newIdx ] = going;

                var completeCallback = new TweenCallback(
                  () =>
                  {
                    Tile boardTile = topTile.GetComponent<Tile>();
                    if ( boardTile != null )
                    {
                      boardTile.x = bottomRight.x;
                      boardTile.y = bottomRight.y;

                      if ( topTile.activeSelf && topTile.GetComponent<Animator>() != null )
                      {
                        topTile.GetComponent<Animator>().SetTrigger("Falling");

                        if ( !fallingSoundPlayed )
                        {
                          fallingSoundPlayed = true;
                        }
                      }
                    }

                    EventManager.Raise(new TilePresentationCompleteEvent());
                  });

                CreateAndAddChainedTransition(cTT, topTile, tilePositions[ newIdx ], completeCallback);

                columnWasMoved = true;
              }
            }
          }

          // there has been reported movement of tiles at some point across all columns
          // thus terminate the iteration, gravity needs to be applied again
          // start from the begining i.e. bottom left corner
          if ( columnWasMoved )
            break;
        }

        DebugLogBoardState("Post-Diagonal");
      } while ( columnWasMoved );

      //finally tween all intended position changes
      foreach ( var kvp in transitions )
      {
        // All chains are queued at once; ProcessPendingTilePresentations starts them on its next
        // pass.
        pendingTilePresentations.Add(kvp.Value);
      }

      // If nothing moved, one event is raised at once after a matching increment so the Resolution
      // phase still completes.
      if(pendingTilePresentations.Count == 0)
      {
        ++numTilesPresenting;
        EventManager.Raise(new TilePresentationCompleteEvent());
      }
    }

    /// <summary>
    /// Spreads chocolate by one cell: chocolates are tried in random order and the first with a
    /// neighbour that is neither a collectable nor a special block converts it, checking left,
    /// right, then the two vertical neighbours. Skipped if a chocolate was destroyed this move.
    /// </summary>
    void ExpandChocolate()
    {
      if( explodedChocolate == true )
        return;

      //pick random chocolate
      List<GameObject> chocolateTiles = tiles.FindAll(x => x != null && x.GetComponent<Chocolate>() != null);

      if ( chocolateTiles.Count > 0 )
      {
        ListShuffle.Shuffle(chocolateTiles, rng);

        bool chocolatePropagated = false;
        foreach ( GameObject chTile in chocolateTiles )
        {
          int x = chTile.GetComponent<Tile>().x;
          int y = chTile.GetComponent<Tile>().y;

          List<Vector2Int> neighbourCoordinates = new List<Vector2Int>();
          neighbourCoordinates.Add(new Vector2Int(x - 1, y));
          neighbourCoordinates.Add(new Vector2Int(x + 1, y));
          neighbourCoordinates.Add(new Vector2Int(x, y + 1));
          neighbourCoordinates.Add(new Vector2Int(x, y - 1));

          List<GameObject> neighbourTiles = new List<GameObject>();
          neighbourTiles.Add(GetTile(neighbourCoordinates[0]));
          neighbourTiles.Add(GetTile(neighbourCoordinates[1]));
          neighbourTiles.Add(GetTile(neighbourCoordinates[2]));
          neighbourTiles.Add(GetTile(neighbourCoordinates[3]));

          int count = neighbourTiles.Count;
          for(int i=0; i<count; i++) {
            GameObject tile = neighbourTiles[i];

            if(tile != null && tile.GetComponent<Collectable>()==null && tile.GetComponent<SpecialBlock>()==null) {
              // The chocolate takes the cell before the old tile returns to its pool.
              CreateChocolate(neighbourCoordinates[i].x, neighbourCoordinates[i].y);
              tile.GetComponent<PooledObject>().pool.ReturnObject(tile);

              chocolatePropagated = true;
              Singleton<AudioManager>.Instance.Events.gameplaySFX.virusDuplicate.Play();
              break;
            }
          }

          if(chocolatePropagated) {
            return;
          }
        }
      }
    }

    //--------- LEVEL SHUFFLING ---------
    public void DebugShuffleLevel()
    {
      // Debug shuffle, only from the Input phase.
      if(gameBoardState.Equals(EGameBoardState.Input))
      {
        BetterCoroutines.Start( DebugShuffleLevelAsync() );
      }
    }

    /// <summary>
    /// Clears hints, waits, shows the reshuffle popup, shuffles and waits until every cell is
    /// accounted for.
    /// </summary>
    private IEnumerator DebugShuffleLevelAsync()
    {
      ClearSuggestedMatch();

      yield return BetterCoroutines.WaitForSeconds(Tuning.game.timeBetweenLevelRegeneration);

      for ( int i = 0; i < tiles.Count; i++ )
      {
        if ( tiles[ i ] != null && tiles[ i ].GetComponent<BoxCollider2D>() != null )
        {
          tiles[ i ].GetComponent<BoxCollider2D>().enabled = false;
        }
      }

      GenericPopupScreen.Show("No Matches", "Reshuffling!");
      GamePopup<GenericPopupScreen>.EnableOkButton(false);
      GamePopup<GenericPopupScreen>.EnableNoButton(false);
      GamePopup<GenericPopupScreen>.EnableCloseButton(false);

      yield return BetterCoroutines.WaitForSeconds(1.5f);

      Menu<GenericPopupScreen>.Instance.OnBackPressed();

      ShuffleLevel();
      // Empty cells are counted at once in ShuffleLevel and filled ones when their tween ends, so
      // this waits for the last tween.
      while ( shuffledTileCount < tiles.Count )
      {
        yield return null;
      }

      yield return BetterCoroutines.WaitForSeconds(1f);
    }

    /// <summary>
    /// Highlights a random playable swap. It checks whether tile A's colour would line up at B's
    /// cell (A's own cell ignored), else the reverse, and highlights that line plus the moving
    /// tile. Inactive tiles skip the hint, so it is tried again later.
    /// </summary>
    private void HighlightRandomMatch(List<Swap> swaps)
    {
      var rand = UnityEngine.Random.Range(0, swaps.Count);

      var swap = swaps[ rand ];
      if ( swap.tileA == null || !swap.tileA.activeSelf || swap.tileB == null || !swap.tileB.activeSelf )
      {
        return;
      }

      int colA = swap.tileA.GetComponent<Tile>().x;
      int rowA = swap.tileA.GetComponent<Tile>().y;
      int indexA = colA + rowA * level.width;

      int colB = swap.tileB.GetComponent<Tile>().x;
      int rowB = swap.tileB.GetComponent<Tile>().y;
      int indexB = colB + rowB * level.width;

      List<GameObject> suggsA = null;
      if ( swap.tileA.GetComponent<Candy>() != null )
      {
        CandyColor c = swap.tileA.GetComponent<Candy>().color;
        suggsA = FindColoredCandiesToHighlight( c, indexB, new List<int> { indexA } );
      }

      if ( suggsA != null && suggsA.Count > 0 )
      {
        suggsA.Add(swap.tileA);
      }
      else
      {
        if ( swap.tileB.GetComponent<Candy>() != null )
        {
          CandyColor c = swap.tileB.GetComponent<Candy>().color;
          suggsA = FindColoredCandiesToHighlight( c, indexA, new List<int> { indexB } );
        }

        if ( suggsA != null && suggsA.Count > 0 )
        {
          suggsA.Add(swap.tileB);
        }
      }

      if ( suggsA != null && suggsA.Count > 0 )
      {
        suggestedMatch.AddRange(suggsA);
      }

      foreach ( GameObject go in suggestedMatch )
      {
        if ( go.gameObject.activeSelf && go.GetComponent<Animator>() != null )
        {
          go.GetComponent<Animator>().SetTrigger( "SuggestedMatch" );
        }
      }

      suggestionShown = true;
    }

    /// <summary>
    /// Highlights a colour bomb and one candy next to it.
    /// </summary>
    private void HighlightColorBomb(GameObject playableColorBomb, GameObject playableNeighbour)
    {
      suggestedMatch.Add(playableColorBomb);
      suggestedMatch.Add(playableNeighbour);

      foreach ( var go in suggestedMatch )
      {
        if ( go.gameObject.activeSelf && go.GetComponent<Animator>() != null )
        {
          go.GetComponent<Animator>().SetTrigger( "SuggestedMatch" );
        }
      }

      suggestionShown = true;
    }

    /// <summary>
    /// Reshuffle: shuffles the plain candies among their own cells, then tweens every tile to its
    /// cell. It runs in the Match phase, so when all tweens end HandleMatches resolves any lines
    /// the shuffle made.
    /// </summary>
    void ShuffleLevel()
    {
      ConsecutiveShuffleCount++;

      expandChocolate = false;
      isPlayerMatch = false;
      isFromBooster = false;

      SetGameBoardState(EGameBoardState.Match);

      shuffledTileCount = 0;

      //shuffle existing regular candies
      List<int> regulars = new List<int>();
      for ( int col = 0; col < level.width; col++ )
      {
        for ( int row = 0; row < level.height; row++ )
        {
          int index = col + row * level.width;
          GameObject go = tiles[ index ];
          // Striped and wrapped candies keep their cells; other tiles with a Candy component are
          // shuffled.
          if ( go != null && go.GetComponent<Candy>() != null &&
              !go.GetComponent<StripedCandy>() &&
              !go.GetComponent<WrappedCandy>() )
          {
            regulars.Add( index );
          }
        }
      }

      for ( int n = 0; n < regulars.Count; n++ )
      {
        int indexA = regulars[ n ];
        GameObject tileA = tiles[ indexA ];

        int oldXA = tiles[ indexA ].GetComponent<Candy>().x;
        int oldYA = tiles[ indexA ].GetComponent<Candy>().y;

        // Standard Fisher-Yates step picking from n to the end; the two tiles swap both grid slots
        // and coordinates.
        int rSwapIdx = rng.Next(n, regulars.Count);
        int indexB = regulars[ rSwapIdx ];
        GameObject tileB = tiles[ indexB ];

        int oldXB = tiles[ indexB ].GetComponent<Candy>().x;
        int oldYB = tiles[ indexB ].GetComponent<Candy>().y;

        tiles[ indexA ].GetComponent<Candy>().x = oldXB;
        tiles[ indexA ].GetComponent<Candy>().y = oldYB;

        tiles[ indexB ].GetComponent<Candy>().x = oldXA;
        tiles[ indexB ].GetComponent<Candy>().y = oldYA;

        tiles[ indexA ] = tiles[ indexB ];
        tiles[ indexB ] = tileA;
      }

      for ( int i = 0; i < tiles.Count; i++ )
      {
        if ( tiles[ i ] != null )
        {
          var tile = tiles[i];
          // Each landing re-enables the collider turned off by the prompt, counts the cell and
          // raises the event that MoveTile's increment expects.
          var callback = new TweenCallback(
            () =>
            {
              if ( tile.GetComponent<BoxCollider2D>() != null )
              {
                tile.GetComponent<BoxCollider2D>().enabled = true;
              }
              shuffledTileCount++;

              EventManager.Raise(new TilePresentationCompleteEvent());
            });

          MoveTile(tile, tilePositions[i], Tuning.game.shuffleTime, callback);
        }
        else
        {
          shuffledTileCount++;
        }
      }
    }

    /// <summary>
    /// Advances the phase when the last outstanding presentation ends: Match to HandleMatches,
    /// Match_ExplodeTiles to exploding and collecting, Match_ConsumeCandies to gravity, Resolution
    /// to the next matching round, or back to Input once the game is finished. Other phases only
    /// lower the counter.
    /// </summary>
    void OnTilePresentationComplete(TilePresentationCompleteEvent e, object target)
    {
      --numTilesPresenting;
      if ( gameBoardState.Equals(EGameBoardState.Match) && numTilesPresenting <= 0 ) {
        HandleMatches(isPlayerMatch, isFromBooster);
      }
      else if ( gameBoardState.Equals(EGameBoardState.Match_ExplodeTiles) && numTilesPresenting <= 0 ) {
        ExplodeMatches( matches, isPlayerMatch, isFromBooster );
        isPlayerMatch = false;
        isFromBooster = false;

        CollectAndConsumeCandies();
      }
      else if(gameBoardState.Equals(EGameBoardState.Match_ConsumeCandies) && numTilesPresenting <= 0) {
        StartResolutionPhase();
      }
      else if ( gameBoardState.Equals(EGameBoardState.Resolution) && numTilesPresenting <= 0 ) {

        if(matchGameScreen.gameFinished) {
          SetGameBoardState(EGameBoardState.Input);
        }
        else {
          StartMatchingPhase();
        }
      }
    }

    /// <summary>
    /// Runs every frame for the level. In playable phases it starts every queued presentation,
    /// newest first, raising numTilesPresenting before each, then empties the queue; in Scan and
    /// Wrap queued items wait.
    /// </summary>
    private IEnumerator ProcessPendingTilePresentations()
    {
      while ( true )
      {
        if ( gameBoardState.State >= EGameBoardState.Input
             && gameBoardState.State <= EGameBoardState.Resolution )
        {
          for ( int i = pendingTilePresentations.Count - 1; i >= 0; --i )
          {
            ++numTilesPresenting;
            pendingTilePresentations[ i ].Act();
          }
          pendingTilePresentations.Clear();
        }

        yield return null;
      }
    }

    /// <summary>
    /// Counted tween for a tile; its callback must raise the completion event. A delay of 0 or less
    /// means none.
    /// </summary>
    void MoveTile( GameObject tile, Vector3 targetPosition, float time, TweenCallback callback = null, Ease ease = Ease.Unset, float delay = -1f )
    {
      ++numTilesPresenting;

      Tweener t = tile.transform.DOMove( targetPosition, time );

      if ( delay > 0f )
      {
        t.SetDelay( delay );
      }

      if ( ease != Ease.Unset )
      {
        t.SetEase( ease );
      }

      if ( callback != null )
      {
        t.OnComplete( callback );
      }
    }

    /// <summary>
    /// Resets the hint animation on active tiles and restarts the hint timer.
    /// </summary>
    void ClearSuggestedMatch()
    {
      foreach ( GameObject go in suggestedMatch )
      {
        if ( go.gameObject.activeSelf )
        {
          go.GetComponent<Animator>().SetTrigger("Reset");
        }
      }
      suggestedMatch.Clear();
      suggestionShown = false;
      highlightSuggestionCountdown = Tuning.game.timeBetweenMatchSuggestions;
    }

    //--------- SPECIAL CANDIES ---------

    public void AwardSpecialCandies( Action onComplete )
    {
      // Starts the end-of-level award; onComplete runs when it is done.
      BetterCoroutines.Start( AwardSpecialCandiesAsync( onComplete ) );
    }

    /// <summary>
    /// Shows one currency popup at a world position: it rises 2 * yTarget units, drifts toward the
    /// screen centre and grows, then fades and returns to the pool. rewardCB gets +1 at the start
    /// and -1 at the end so callers can wait for all popups.
    /// </summary>
    IEnumerator PresentBonusCurrency( Vector3 pos, string currencyType, int value, int maxYTarget, int yTarget, Action<int> rewardCB )
    {
      var currencyObj = uiPool.currency.GetObject();
      currencyObj.transform.position = pos;
      currencyObj.transform.rotation = Quaternion.identity;
      currencyObj.transform.localScale = Vector3.one;

      var cw = currencyObj.GetComponent<CurrencyWidget>();
      cw.SetCurrency( currencyType, value );

      Vector3 screenPos = gameCamera.WorldToScreenPoint( pos );
      float screenCenter = Screen.width / 2f;

      float yHeight = yTarget * 2f;
      float xOffset = 0.0f;

      // Drift is maxYTarget * tan 45°, that is maxYTarget, scaled by how far from the centre the
      // point is. Example: width 1080, point at x 810, maxYTarget 3 give offsetPct 0.5 and a drift
      // of -1.5 toward the centre.
      if ( !Mathf.Approximately( screenCenter, screenPos.x ) )
      {
        float offsetPct = Mathf.Abs( screenPos.x - screenCenter ) / screenCenter;
        xOffset = maxYTarget * Mathf.Tan(45 * Mathf.Deg2Rad);

        if ( screenPos.x > screenCenter )
        {
          xOffset = -xOffset;
        }

        xOffset *= offsetPct;
      }

      int delta = 1;
      rewardCB?.Invoke( delta );
      var moveYTween = currencyObj.transform.DOMoveY( yHeight, 0.75f ).
        SetRelative();
      var moveXTween = currencyObj.transform.DOMoveX( xOffset, 0.75f ).
        SetRelative();
      var scaleTween = currencyObj.transform.DOScale( 2, 0.75f );

      yield return BetterCoroutines.WaitWhile( 
        () => { return moveYTween.IsPlaying() || moveXTween.IsPlaying() || scaleTween.IsPlaying(); } );

      // do slight pause, then fade out
      yield return BetterCoroutines.WaitForSeconds( 0.1f );

      yield return BetterCoroutines.Start( cw.FadeAlpha( 0, 0.25f ) );

      rewardCB?.Invoke( -delta );
      cw.Reset(1);
      uiPool.currency.ReturnObject( currencyObj );
    }

    /// <summary>
    /// For each position, shows one popup per currency of its reward, 0.1 s apart, stacked by
    /// yTarget: three currencies rise 6, 4 and 2 units. currencyStepCB first receives the number of
    /// positions so the caller can advance through its reward list.
    /// </summary>
    IEnumerator DoBonusCurrencyPresentation( List<CurrencyDict> remainingMoveRewardsList,
                                             List<Vector3> explodedCreatedTiles,
                                             Action<int> rewardCB, Action<int> currencyStepCB )
    {
      currencyStepCB?.Invoke( explodedCreatedTiles.Count );

      for ( int i = 0; i < explodedCreatedTiles.Count; ++i )
      {
        CurrencyDict remainingMoveRewards = remainingMoveRewardsList[ i ];
        int yTarget = remainingMoveRewards.Count;

        foreach ( var kvp in remainingMoveRewards )
        {
          BetterCoroutines.Start( PresentBonusCurrency( explodedCreatedTiles[ i ], kvp.Key, kvp.Value, remainingMoveRewards.Count, yTarget, rewardCB ) );
          yTarget--;

          yield return BetterCoroutines.WaitForSeconds( 0.1f );
        }
      }
    }

    /// <summary>
    /// Fires one award special: explodes it and its chain, marks caught specials, runs gravity
    /// directly without the match phases and starts their currency popups, then waits until the
    /// board is back in Input.
    /// </summary>
    IEnumerator ExplodeSpecialCandyAsync( GameObject tileToExplode, List<GameObject> createdTiles,
                                          HashSet<GameObject> trackedGOs, List<CurrencyDict> remainingMoveRewardsList,
                                          Action<int> rewardCB, Action<int> currencyStepCB )
    {
      List<Vector3> positionsOfCreated = ExplodeTile( tileToExplode, createdTiles, trackedGOs, false );

      Singleton<AudioManager>.Instance.Events.gameplaySFX.turnGem.Play();
      StartResolutionPhase();

      int id = BetterCoroutines.Start( DoBonusCurrencyPresentation( remainingMoveRewardsList, positionsOfCreated, rewardCB, currencyStepCB ) );
      bonusCurrencyCoroutinesIds.Add( id );

      yield return BetterCoroutines.WaitWhile( () => { return !gameBoardState.Equals( EGameBoardState.Input ); } );
    }

    /// <summary>
    /// Returns the items in random order using UnityEngine.Random; the input list is emptied.
    /// </summary>
    List<T> ShuffleList<T>( List<T> l )
    {
      List<T> list = new List<T>();
      int rand = 0;
      while ( l.Count > 0 )
      {
        rand = UnityEngine.Random.Range( 0, l.Count );
        list.Add( l[ rand ] );
        l.RemoveAt( rand );
      }

      return list;
    }

    /// <summary>
    /// Splits the level's remaining-moves reward into one CurrencyDict per created special. Each
    /// currency gets an even share of the specials, rounding differences go to the highest-valued
    /// currency, each share is split into equal parts with the rest on the last part, and
    /// currencies with no share are added to the last split. The result is shuffled.
    /// </summary>
    List<CurrencyDict> CalculateRewardsList( int createdTileCount )
    {
      if ( createdTileCount == 0 )
      {
        return null;
      }

      CurrencyDict remainingMovesBonusRewards =
        GameServerManager.Instance.GetGameStateApi().Puzzle.GetRemainingMovesBonusRewards( levelNum, createdTileCount );

      // A single special gets the whole reward.
      if ( createdTileCount == 1 )
      {
        return new List<CurrencyDict> { remainingMovesBonusRewards };
      }

      List<Tuple<string, int>> fromData = new List<Tuple<string, int>>();

      int minValue = int.MaxValue;
      foreach ( var kvp in remainingMovesBonusRewards )
      {
        if ( kvp.Value < minValue )
        {
          minValue = kvp.Value;
        }

        fromData.Add( new Tuple<string, int>( kvp.Key, kvp.Value ) );
      }

      List<float> valueScalers = new List<float>();
      float valueScaleSum = 0;
      int maxValue = int.MinValue;
      int maxIndex = -1;
      for ( int i = 0; i < fromData.Count; ++i )
      {
        if ( fromData[ i ].Item2 > maxValue )
        {
          maxValue = fromData[ i ].Item2;
          maxIndex = i;
        }

        float scale = 1;
        valueScaleSum += scale;
        valueScalers.Add(scale);
      }

      // Example: 3 specials and one currency worth 100 give 3 parts of 33, 33 and 34.
      float itemsPerScale = createdTileCount / valueScaleSum;

      int itemSum = 0;
      List<int> itemsPerIndex = new List<int>();
      for ( int i = 0; i < fromData.Count; ++i )
      {
        int runtimeValues = Mathf.RoundToInt( valueScalers[ i ] * itemsPerScale );

        itemsPerIndex.Add( runtimeValues );
        itemSum += runtimeValues;
      }

      // Example: 2 specials and three currencies each round to 1, summing to 3, so the
      // highest-valued currency drops to 0 and its amount is added to the last split.
      int delta = createdTileCount - itemSum;
      itemsPerIndex[ maxIndex ] += delta;

      List<CurrencyDict> currencySplits = new List<CurrencyDict>();
      List<CurrencyDict> left = new List<CurrencyDict>();
      for ( int i = 0; i < itemsPerIndex.Count; ++i )
      {
        int runtimeValues = itemsPerIndex[ i ];
        // We have no place to put currency, add it to left
        if ( runtimeValues == 0 )
        {
          left.Add( new CurrencyDict( fromData[ i ].Item1, fromData[ i ].Item2 ) );
          continue;
        }

        // Split data evenly
        int total = fromData[ i ].Item2;
        int dividedValue = Mathf.RoundToInt( (float)total / (float)runtimeValues );
        // The last part takes the remainder so the parts add up to the total.
        int remainderValue = total - (runtimeValues - 1) * dividedValue;

        for ( int n = 0; n < runtimeValues - 1; ++n )
        {
          currencySplits.Add( new CurrencyDict( fromData[ i ].Item1, dividedValue ) );
        }
        CurrencyDict cd = new CurrencyDict( fromData[ i ].Item1, remainderValue );
        currencySplits.Add( cd );
      }

      for ( int i = 0; i < left.Count; ++i )
      {
        currencySplits[ currencySplits.Count - 1 ].AddCurrency( left[ i ] );
      }

      currencySplits = ShuffleList(currencySplits);
      return currencySplits;
    }

    void LogCurrencyDict( int idx, CurrencyDict cd )
    {
    }

    /// <summary>
    /// End-of-level award: every remaining move becomes a striped or wrapped candy on a random
    /// plain candy, flying in from the move counter. The specials are then fired one by one, each
    /// with its share of the bonus reward, until done or the player triggers the early-out; finally
    /// it waits for popups and calls onComplete.
    /// </summary>
    IEnumerator AwardSpecialCandiesAsync( Action onComplete )
    {
      currentlyAwarding = true;

      float creationWaitTime = Tuning.game.rewardedCandiesCreationTime;
      float explosionTime = Tuning.game.rewardedCandiesExplosionTime;

      List<GameObject> createdTiles = new List<GameObject>();
      List<Vector3> createdTilePos = new List<Vector3>();

      // create special tiles from leftover moves
      while ( currentLimit > 0 )
      {
        int rnd;
        int attempt = 0;
        // Up to 1000 random cells are tried for a plain candy; if none is found an error is logged
        // and the remaining moves are not converted.
        do
        {
          rnd = rng.Next(0, tiles.Count);

          attempt++;
        } while ( attempt <= 1000 && (tiles[ rnd ] == null || (tiles[ rnd ] != null && !IsNormalCandy( tiles[ rnd ] ))) );

        if ( attempt > 1000 )
        {
          Debug.LogErrorFormat( "Max Iterations with current limit = {0}!", currentLimit );
          break;
        }

        // The old candy stays in the scene until the new special has landed, then returns to its
        // pool; the grid already points to the special.
        GameObject tileToDestroy = tiles[ rnd ];
        GameObject newTile = null;

        // create special candy
        if ( level.awardedSpecialCandyType == AwardedSpecialCandyType.Striped )
        {
          if ( (rng.Next(0, 2) % 2) == 0 )
            newTile = CreateHorizontalStripedTile( rnd % level.width, rnd / level.width, GetRandomCandyColor() );
          else
            newTile = CreateVerticalStripedTile( rnd % level.width, rnd / level.width, GetRandomCandyColor() );
        }
        else
        {
          newTile = CreateWrappedTile( rnd % level.width, rnd / level.width, GetRandomCandyColor() );
        }

        // remove move
        currentLimit--;
        matchGameScreen.UpdateMoveCount();

        Vector3 target = tilePositions[ rnd ];

        createdTiles.Add( newTile );
        createdTilePos.Add( target );

        // move special candy to its target
        newTile.transform.position = moveCounterPosition.position;
        newTile.transform.DOMove( target, creationWaitTime ).SetEase( Ease.InQuad );
        Singleton<AudioManager>.Instance.Events.gameplaySFX.turnWoosh.Play();

        yield return BetterCoroutines.WaitForSeconds(creationWaitTime);

        // destroy the original square
        if ( tileToDestroy != null )
        {
          tileToDestroy.GetComponent<PooledObject>().pool.ReturnObject(tileToDestroy);
        }
      }

      expandChocolate = false;
      didAnySpecialCandyExplode = false;

      int activeRewardCount = 0;
      Action<int> rewardVisCB = delta => { activeRewardCount += delta; };

      // currencyStepsIdx advances as each special's reward is shown, so the next explosion
      // receives the rewards still unused.
      int currencyStepsIdx = 0;
      Action<int> useCurrencyStep = delta => { currencyStepsIdx += delta; };

      var currencySteps = CalculateRewardsList( createdTiles.Count );

      // start exploding special tiles, no matching allowed
      HashSet<GameObject> trackedGOs = new HashSet<GameObject>();
      for ( int i = 0; i < createdTiles.Count; ++i )
      {
        GameObject createdTile = createdTiles[ i ];
        // Specials already caught in an earlier blast are skipped.
        if ( !trackedGOs.Contains( createdTile ) )
        {
          if ( gameEndEarlyOutTriggered )
          {
            break;
          }

          // A special no longer active has already gone; only its reward popup is shown at its
          // cell.
          if ( createdTile.activeSelf )
          {
            yield return BetterCoroutines.Start( ExplodeSpecialCandyAsync( createdTile, createdTiles, trackedGOs,
              currencySteps.GetRange( currencyStepsIdx, currencySteps.Count - currencyStepsIdx ), rewardVisCB, useCurrencyStep ) );
          }
          else
          {
            trackedGOs.Add( createdTile );
            var currencyStep = currencySteps.GetRange( currencyStepsIdx, 1 );
            List<Vector3> worldPos = new List<Vector3> { createdTilePos[i] };

            int id = BetterCoroutines.Start( DoBonusCurrencyPresentation( currencyStep, worldPos, rewardVisCB, useCurrencyStep ) );
            bonusCurrencyCoroutinesIds.Add( id );
          }

          yield return BetterCoroutines.WaitForSeconds(explosionTime);
        }
      }

      // Without early-out, waits until every popup has finished.
      if ( !gameEndEarlyOutTriggered )
      {
        yield return BetterCoroutines.WaitWhile( () => { return activeRewardCount > 0; } );
      }

      onComplete();
    }

    bool IsNormalCandy(GameObject tile)
    {
      return tile.GetComponent<Candy>() != null &&
             tile.GetComponent<StripedCandy>() == null &&
             tile.GetComponent<WrappedCandy>() == null;
    }

    bool IsSpecialCandy(GameObject tile)
    {
      return tile.GetComponent<StripedCandy>() != null ||
             tile.GetComponent<WrappedCandy>() != null ||
             tile.GetComponent<ColorBomb>() != null;
    }

    /// <summary>
    /// Random colour from the level's palette using the seeded rng.
    /// </summary>
    CandyColor GetRandomCandyColor()
    {
      var availableColors = new List<CandyColor>();
      availableColors.AddRange(level.availableColors);

      int rnd = rng.Next( 0, availableColors.Count );
      return availableColors[ rnd ];
    }

    /// <summary>
    /// Entering booster mode: tiles the skill cannot target are masked or tinted and lose their
    /// collider, and all tile animators are paused. Types with no check function leave the tiles
    /// unchanged.
    /// </summary>
    public void OnBoosterModeEnabled( Skill.Config skillConfig )
    {
      ClearSuggestedMatch();

      Func<Skill.Config, Tile, ElementType, bool> checkFunction = null;
      switch ( skillConfig.skillType )
      {

        case BoosterType.Lollipop:
          checkFunction = LollipopBooster.CanInteract;
          break;

        case BoosterType.Bomb:
          checkFunction = Booster.CanInteract;
          break;

        case BoosterType.ColorBomb:
          checkFunction = ColorBombBooster.CanInteract;
          break;

        case BoosterType.RowBomb:
          checkFunction = RowBombBooster.CanInteract;
          break;


        case BoosterType.ColumnBomb:
          checkFunction = ColumnBombBooster.CanInteract;
          break;
      }

      if ( checkFunction != null )
      {
        foreach ( GameObject go in tiles )
        {
          if ( go != null )
          {
            var t = go.GetComponent<Tile>();
            ElementType elementType = ElementType.None;

            if ( go.GetComponent<Tile>() != null )
            {
              int index = GetIndex(t.x, t.y);
              if ( index != -1 && level.tiles[ index ] != null )
              {
                elementType = level.tiles[ index ].elementType;
              }

              if ( !checkFunction( skillConfig, t, elementType ) )
              {
                if ( boosterInvalidUseMask )
                {
                  tilePool.maskTilePool.GetObject().transform.position = go.transform.position;
                }
                else
                {
                  go.GetComponent<SpriteRenderer>().DOColor(boosterInvalidColor, 0.5f);
                }

                if ( go.GetComponent<BoxCollider2D>() )
                {
                  go.GetComponent<BoxCollider2D>().enabled = false;
                }
              }
            }

            if ( go.GetComponent<Animator>() != null )
            {
              go.GetComponent<Animator>().enabled = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Undoes booster mode on every tile: masks or tint reset, animators and colliders on,
    /// including colliders disabled for other reasons.
    /// </summary>
    public void OnBoosterModeDisabled()
    {
      //reset boosterInvalid tiles to original color

      if ( boosterInvalidUseMask )
      {
        tilePool.maskTilePool.Reset();
      }

      foreach ( GameObject go in tiles )
      {
        if ( go != null )
        {
          if ( !boosterInvalidUseMask )
          {
            go.GetComponent<SpriteRenderer>().DOColor( Color.white, 0.5f );
          }

          if ( go.GetComponent<Animator>() != null )
          {
            go.GetComponent<Animator>().enabled = true;
          }

          if ( go.GetComponent<BoxCollider2D>() )
          {
            go.GetComponent<BoxCollider2D>().enabled = true;
          }
        }
      }
    }

    /// <summary>
    /// Counter of busy operations for outside callers; IsBoardBusy is true while it is above zero.
    /// </summary>
    int boardBusyOps = 0;
    public bool IsBoardBusy() { return boardBusyOps > 0; }
    public void IncrementBoardBusyOps() { boardBusyOps++; }
    public void DecrementBoardBusyOps() { boardBusyOps--; }
    public void ResetBoardBusyOps() { boardBusyOps = 0; }

    /// <summary>
    /// Masks and disables every tile except the listed cell indices; null lets none through.
    /// ResetBlocks undoes it.
    /// </summary>
    public void FocusBlocks( List<int> blockIndexesToFocus = null, float fadeDuration = 0.5f )
    {
      for ( int i = 0; i < tiles.Count; i++ )
      {
        if ( blockIndexesToFocus == null || !blockIndexesToFocus.Contains( i ) )
        {
          GameObject tile = tiles[ i ];
          if ( tile == null )
          {
            continue;
          }

          var animator = tile.GetComponent<Animator>();
          if ( animator != null )
          {
            animator.enabled = false;
          }

          tilePool.maskTilePool.GetObject().transform.position = tile.transform.position;

          var collider = tile.GetComponent<BoxCollider2D>();
          if ( collider != null )
          {
            collider.enabled = false;
          }
        }
      }
    }

    public void ResetBlocks( float fadeDuration = 0.5f )
    {
      foreach ( GameObject tile in tiles )
      {
        if ( tile == null )
        {
          continue;
        }

        var animator = tile.GetComponent<Animator>();
        if ( animator != null )
        {
          animator.enabled = true;
        }

        var collider = tile.GetComponent<BoxCollider2D>();
        if ( collider != null )
        {
          collider.enabled = true;
        }
      }

      tilePool.maskTilePool.Reset();
    }

    /// <summary>
    /// Highlights the bottom exits of the given columns; entries are null for columns with no exit.
    /// </summary>
    public void HighlightBottomExits( int[] columns, bool enable )
    {
      for ( int i = 0; i < columns.Length; i++ )
      {
        bottomExitTiles[ columns[ i ] ].GetComponent<BottomExit>().SetHighlight( enable );
      }
    }

    /// <summary>
    /// Row-major index with no bounds check.
    /// </summary>
    public int GetIndex(int col, int row)
    {
      return row * level.width + col;
    }

    private Vector2Int GetCoords(int index)
    {
      int col = index % level.width;
      int row = index / level.width;
      return new Vector2Int(col, row);
    }

    /// <summary>
    /// All collectables on the board, column by column from the bottom up.
    /// </summary>
    public List<Tile> GetCollectables()
    {
      List<Tile> collectables = new List<Tile>();

      for (int col = 0; col < level.width; col++)
      {
        int index = 0;

        for (int row = level.height - 1; row >= 0; row--)
        {
          index = col + row * level.width;
          if (tiles[index] == null)
          {
            continue;
          }

          Tile tile = tiles[index].GetComponent<Tile>();
          if (tile is Collectable)
          {
            collectables.Add(tile);
          }
        }
      }

      return collectables;
    }

    /// <summary>
    /// Per-cell chain record used during Detect: horizontal and vertical hold the cell indices of a
    /// same-colour run, shared by reference between all cells of that run.
    /// </summary>
    private class SwapDetectionHelper
    {
      public List<int> horizontal;
      public List<int> vertical;

      public SwapDetectionHelper()
      {
        horizontal = new List<int>();
        vertical = new List<int>();
      }

      public void Reset()
      {
        horizontal.Clear();
        vertical.Clear();
      }
    }

    /// <summary>
    /// Finds swaps that would complete a line of three. Detect builds same-colour runs per row and
    /// column, then looks at the ends of runs of two or more and at one-cell gaps between two
    /// same-colour candies for a candy of that colour next to the open cell.
    /// </summary>
    public class SwapsDetector
    {
      private GameBoard gameBoard;

      private Dictionary<int, CandyColor> colorLookupTable;
      private Dictionary<CandyColor, List<int>> tileIndexLookupTable;
      private Dictionary<CandyColor, Dictionary<int, List<SwapDetectionHelper>>> mainLookupTable;

      List<List<int>> horizontalLists;
      List<List<int>> verticalLists;

      int boardSize;
      int stride;

      GameBoardObjectPool<Swap> swapPool;
      public List<Swap> possibleSwaps;

      GameBoardObjectPool<SwapDetectionHelper> detectionHelperPool;
      GameBoardObjectPool<List<SwapDetectionHelper>> detectionHelperListPool;

      public SwapsDetector()
      {
        colorLookupTable = new Dictionary<int, CandyColor>();
        tileIndexLookupTable = new Dictionary<CandyColor, List<int>>();
        mainLookupTable = new Dictionary<CandyColor, Dictionary<int, List<SwapDetectionHelper>>>();

        horizontalLists = new List<List<int>>();
        verticalLists = new List<List<int>>();

        swapPool = new GameBoardObjectPool<Swap>();
        possibleSwaps = new List<Swap>();

        detectionHelperPool = new GameBoardObjectPool<SwapDetectionHelper>();
        detectionHelperListPool = new GameBoardObjectPool<List<SwapDetectionHelper>>();
      }

      /// <summary>
      /// Clears the tables for a fresh Detect and returns all pooled helpers and swaps; the six
      /// per-colour entries are created once and reused.
      /// </summary>
      private void Reset(GameBoard board)
      {
        // Slight reallocation optimizations.
        gameBoard = board;
        stride = gameBoard.level.width;
        boardSize = stride*gameBoard.level.height;

        colorLookupTable.Clear(); // Contains grid index and its color

        if ( tileIndexLookupTable.Count == 0 )
        {
          for ( int i = 0; i < 6; i++ )
          {
            tileIndexLookupTable.Add( (CandyColor)i, new List<int>() ); // Contains lists of all indices for a given color
          }
        }
        foreach ( var kvp in tileIndexLookupTable )
        {
          kvp.Value.Clear();
        }

        if ( mainLookupTable.Count == 0 )
        {
          for ( int i = 0; i < 6; i++ )
          {
            mainLookupTable.Add( (CandyColor)i, 
              new Dictionary<int, List<SwapDetectionHelper>>() ); // Contains each color as separate dictionary of index to helper list. Each index can have multiple helpers associated with it.
          }
        }

        foreach ( var kvp in mainLookupTable )
        {
          kvp.Value.Clear();
        }

        horizontalLists.Clear(); // Contains index to index mappings with all known horizontal connections
        verticalLists.Clear(); // Contains index to index mappings with all known vertical connections

        swapPool.ReturnAll();
        detectionHelperPool.ReturnAll();
        detectionHelperListPool.ReturnAll();
      }

      /// <summary>
      /// Returns the current swaps to the pool and empties the list; called whenever the board
      /// changes so stale pairs are not used.
      /// </summary>
      public void RepoPossibleSwaps()
      {
        swapPool.Repo(possibleSwaps);
      }

      /// <summary>
      /// Rebuilds possibleSwaps from the board passed in.
      /// </summary>
      public void Detect( GameBoard board )
      {
        swapPool.Repo(possibleSwaps);

        Reset(board);

        var level = gameBoard.level;

        // Collect colors
        for ( int i = 0; i < boardSize; i++ )
        {
          var go = gameBoard.GetTile( i );
          if ( go != null )
          {
            var candy = go.GetComponent<Candy>();
            if ( candy != null )
            {
              // Candies are visited in row-major order, so the left and upper neighbours have been
              // recorded already.
              colorLookupTable.Add( i, candy.color );

              // Main lookup table with indices of candies
              tileIndexLookupTable[ candy.color ].Add( i );

              var lookupTable = mainLookupTable[ candy.color ];
              var helperList = detectionHelperListPool.GetObject();
              helperList.Clear();
              lookupTable.Add( i, helperList );
              var helper = detectionHelperPool.GetObject();
              helper.Reset();

              // Horizontal check
              bool found = false;
              // If the left cell has the same colour and a run ending there, the run is extended.
              // Example: reds at 0, 1 and 2 form one run [0], then [0,1], then [0,1,2], all in the
              // helper made at cell 0.
              if ( i % stride - 1 >= 0 )
              {
                if ( lookupTable.ContainsKey( i - 1 ) )
                {
                  var leftTileHelperList = lookupTable[ i - 1 ];
                  if ( leftTileHelperList != null )
                  {
                    int listCount = leftTileHelperList.Count;
                    for ( int n = 0; n < listCount; ++n )
                    {
                      SwapDetectionHelper existingHelperInHorizontalChain = leftTileHelperList[ n ];
                      if ( existingHelperInHorizontalChain.horizontal.Contains( i - 1 ) )
                      {
                        existingHelperInHorizontalChain.horizontal.Add( i );

                        helperList.Add( existingHelperInHorizontalChain );
                        found = true;
                      }
                    }
                  }
                }
              }

              if ( !found )
              {
                helper.horizontal.Add( i ); // if tile doesnt exist, add current index
              }

              // Vertical check
              found = false;

              var topIndex = i - stride;
              if ( topIndex >= 0 )
              {
                if ( lookupTable.ContainsKey( topIndex ) )
                {
                  var topTileHelperList = lookupTable[ topIndex ];
                  if ( topTileHelperList != null )
                  {
                    int listCount = topTileHelperList.Count;
                    for ( int n = 0; n < listCount; ++n )
                    {
                      SwapDetectionHelper existingHelperInVerticalChain = topTileHelperList[ n ];
                      if ( existingHelperInVerticalChain.vertical.Contains( topIndex ) )
                      {
                        existingHelperInVerticalChain.vertical.Add( i );

                        helperList.Add( existingHelperInVerticalChain );
                        found = true;
                      }
                    }
                  }
                }
              }

              if ( !found )
              {
                helper.vertical.Add( i );
              }

              // The cell's own helper is kept only if it started a new run.
              if ( helper.horizontal.Count > 0 || helper.vertical.Count > 0 )
              {
                helperList.Add( helper );
              }
            }
          }
        }

        // Prepare chains
        foreach ( var kvp in mainLookupTable )
        {
          var color = kvp.Key;
          var table = kvp.Value;

          var indices = tileIndexLookupTable[ color ];
          int indicesCount = indices.Count;
          for ( int i = 0; i < indicesCount; ++i )
          {
            int index = indices[ i ];
            var helperList = table[ index ];
            int helperCount = helperList.Count;
            for ( int n = 0; n < helperCount; ++n )
            {
              var helper = helperList[ n ];
              // Runs are collected once each, compared by list reference.
              if ( !horizontalLists.Contains( helper.horizontal ) )
              {
                if ( helper.horizontal.Count > 0 )
                {
                  horizontalLists.Add( helper.horizontal );
                }
              }

              if ( !verticalLists.Contains( helper.vertical ) )
              {
                if ( helper.vertical.Count > 0 )
                {
                  verticalLists.Add( helper.vertical );
                }
              }
            }
          }
        }

        // Detect swaps in horizontal chains
        int horizontalCount = horizontalLists.Count;
        for ( int i = 0; i < horizontalCount; ++i )
        {
          var horizontalList = horizontalLists[ i ];
          int firstItem = horizontalList[ 0 ];
          CandyColor color = colorLookupTable[ firstItem ];

          // Runs of two or more: the cell just past either end is a target if it holds a candy or
          // collectable, and every same-colour candy next to it, other than the run's end, gives a
          // swap into it.
          if ( horizontalList.Count > 1 )
          {
            int lastItem = horizontalList[ horizontalList.Count-1 ];

            if ( firstItem % stride - 1 >= 0 )
            {
              int leftTileIndex = firstItem - 1;
              GameObject targetLeftTile = gameBoard.GetTile( leftTileIndex );
              if ( targetLeftTile != null )
              {
                if ( targetLeftTile.GetComponent<Candy>() != null || targetLeftTile.GetComponent<Collectable>() != null )
                {
                  var neighbours = gameBoard.FindColoredCandiesAdjacent( color, leftTileIndex, new List<int> { firstItem } );
                  if ( neighbours.Count > 0 )
                  {
                    for ( int n = neighbours.Count, k = 0; k < n; k++ )
                    {
                      var tile = neighbours[ k ];

                      var swap = swapPool.GetObject();
                      swap.tileA = targetLeftTile;
                      swap.tileB = tile;
                      possibleSwaps.Add( swap );
                    }
                  }
                }
              }
            }

            if ( lastItem % stride + 1 < stride )
            {
              int rightTileIndex = lastItem + 1;
              GameObject targetRightTile = gameBoard.GetTile( rightTileIndex );
              if ( targetRightTile != null && (targetRightTile.GetComponent<Candy>() != null || targetRightTile.GetComponent<Collectable>() != null))
              {
                var neighbours = gameBoard.FindColoredCandiesAdjacent( color, rightTileIndex, new List<int> { lastItem } );
                if ( neighbours.Count > 0 )
                {
                  for ( int n = neighbours.Count, k = 0; k < n; k++ )
                  {
                    var tile = neighbours[ k ];

                    var swap = swapPool.GetObject();
                    swap.tileA = targetRightTile;
                    swap.tileB = tile;
                    possibleSwaps.Add( swap );
                  }
                }
              }
            }
          }
          else
          {
            // Single candies: if the cell two to the right, or two below, has the same colour, the
            // middle cell is a target for any same-colour neighbour outside the pair.
            int col = firstItem % stride + 2;
            int index = firstItem + 2;
            if ( col < stride )
            {
              if ( colorLookupTable.ContainsKey(index) && colorLookupTable[ index ] == color )
              {
                int midIndex = firstItem + 1;
                GameObject midTile = gameBoard.GetTile( midIndex );
                if ( midTile != null )
                {
                  if ( midTile.GetComponent<Candy>() != null || midTile.GetComponent<Collectable>() != null )
                  {
                    var neighbours = gameBoard.FindColoredCandiesAdjacent( color, midIndex, new List<int> { firstItem, index } );
                    if ( neighbours.Count > 0 )
                    {
                      for ( int n = neighbours.Count, k = 0; k < n; k++ )
                      {
                        var tile = neighbours[ k ];

                        var swap = swapPool.GetObject();
                        swap.tileA = midTile;
                        swap.tileB = tile;
                        possibleSwaps.Add( swap );
                      }
                    }
                  }
                }
              }
            }

            index = firstItem + 2 * stride;
            if ( index < boardSize )
            {
              if ( colorLookupTable.ContainsKey(index) && colorLookupTable[ index ] == color )
              {
                int midIndex = firstItem + stride;
                GameObject midTile = gameBoard.GetTile( midIndex );
                if ( midTile != null)
                {
                  if ( midTile.GetComponent<Candy>() != null || midTile.GetComponent<Collectable>() != null )
                  {
                    var neighbours = gameBoard.FindColoredCandiesAdjacent( color, midIndex, new List<int> { firstItem, index } );
                    if ( neighbours.Count > 0 )
                    {
                      for ( int n = neighbours.Count, k = 0; k < n; k++ )
                      {
                        var tile = neighbours[ k ];

                        var swap = swapPool.GetObject();
                        swap.tileA = midTile;
                        swap.tileB = tile;
                        possibleSwaps.Add( swap );
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Detect swaps in vertical chains
        int verticalCount = verticalLists.Count;
        for ( int i = 0; i < verticalCount; ++i )
        {
          var verticalList = verticalLists[ i ];
          int firstItem = verticalList[ 0 ];
          CandyColor color = colorLookupTable[ firstItem ];

          // Vertical runs are handled the same way, looking above the first and below the last
          // cell.
          if ( verticalList.Count > 1 )
          {
            int lastItem = verticalList[ verticalList.Count-1 ];

            int upperTileIndex = firstItem - stride;
            if ( upperTileIndex >= 0 )
            {
              GameObject upperTile = gameBoard.GetTile( upperTileIndex );
              if ( upperTile != null )
              {
                if ( upperTile.GetComponent<Candy>() != null || upperTile.GetComponent<Collectable>() != null )
                {
                  var neighbours = gameBoard.FindColoredCandiesAdjacent( color, upperTileIndex, new List<int> { firstItem } );
                  if ( neighbours.Count > 0 )
                  {
                    for ( int n = neighbours.Count, k = 0; k < n; k++ )
                    {
                      var tile = neighbours[k];

                      var swap = swapPool.GetObject();
                      swap.tileA = upperTile;
                      swap.tileB = tile;
                      possibleSwaps.Add( swap );
                    }
                  }
                }
              }
            }

            int lowerTileIndex = lastItem + stride;
            if ( lowerTileIndex < boardSize )
            {
              GameObject lowerTile = gameBoard.GetTile( lowerTileIndex );
              if ( lowerTile != null && (lowerTile.GetComponent<Candy>() != null || lowerTile.GetComponent<Collectable>() != null ) )
              {
                var neighbours = gameBoard.FindColoredCandiesAdjacent( color, lowerTileIndex, new List<int> { lastItem } );
                if ( neighbours.Count > 0 )
                {
                  for ( int n = neighbours.Count, k = 0; k < n; k++ )
                  {
                    var tile = neighbours[k];

                    var swap = swapPool.GetObject();
                    swap.tileA = lowerTile;
                    swap.tileB = tile;
                    possibleSwaps.Add( swap );
                  }
                }
              }
            }
          }
          else
          {
            int col = firstItem % stride + 2;
            int index = firstItem + 2;
            if ( col < stride )
            {
              if ( colorLookupTable.ContainsKey(index) && colorLookupTable[ index ] == color )
              {
                int midIndex = firstItem + 1;
                GameObject midTile = gameBoard.GetTile( midIndex );
                if ( midTile != null )
                {
                  if ( midTile.GetComponent<Candy>() != null || midTile.GetComponent<Collectable>() != null )
                  {
                    var neighbours = gameBoard.FindColoredCandiesAdjacent( color, midIndex, new List<int> { firstItem, index } );
                    if ( neighbours.Count > 0 )
                    {
                      for ( int n = neighbours.Count, k = 0; k < n; k++ )
                      {
                        var tile = neighbours[ k ];

                        var swap = swapPool.GetObject();
                        swap.tileA = midTile;
                        swap.tileB = tile;
                        possibleSwaps.Add( swap );
                      }
                    }
                  }
                }
              }
            }

            index = firstItem + 2 * stride;
            if ( index < boardSize )
            {
              if ( colorLookupTable.ContainsKey( index ) && colorLookupTable[ index ] == color )
              {
                int midIndex = firstItem + stride;
                GameObject midTile = gameBoard.GetTile( midIndex );
                if ( midTile != null )
                {
                  if ( midTile.GetComponent<Candy>() != null || midTile.GetComponent<Collectable>() != null )
                  {
                    var neighbours = gameBoard.FindColoredCandiesAdjacent( color, midIndex, new List<int> { firstItem, index } );
                    if ( neighbours.Count > 0 )
                    {
                      for ( int n = neighbours.Count, k = 0; k < n; k++ )
                      {
                        var tile = neighbours[ k ];

                        var swap = swapPool.GetObject();
                        swap.tileA = midTile;
                        swap.tileB = tile;
                        possibleSwaps.Add( swap );
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Reusable pool of plain objects. GetObject reuses the last freed one or makes a new one;
    /// objects are handed out as they were, so callers reset them. ReturnObject ignores objects not
    /// currently out.
    /// </summary>
    public class GameBoardObjectPool<T> where T : new()
    {
      List<T> pooledObjects;
      List<T> outPool;

      public GameBoardObjectPool()
      {
        pooledObjects = new List<T>();
        outPool = new List<T>();
      }

      public T GetObject()
      {
        T result;
        int pooledCount = pooledObjects.Count;
        if ( pooledCount == 0 )
        {
          result = new T();
          outPool.Add( result );
        }
        else
        {
          int lastFreeIndex = pooledCount - 1;
          result = pooledObjects[ lastFreeIndex ];

          pooledObjects.RemoveAt(lastFreeIndex); // O(1) remove operation
          outPool.Add( result );
        }

        return result;
      }

      public void ReturnObject( T obj )
      {
        if ( outPool.Contains(obj) )
        {
          outPool.Remove(obj);
          pooledObjects.Add(obj);
        }
      }

      /// <summary>
      /// Frees every object handed out.
      /// </summary>
      public void ReturnAll()
      {
        int count = outPool.Count;
        for ( int i = 0; i < count; ++i )
        {
          pooledObjects.Add(outPool[i]);
        }
        outPool.Clear();
      }

      /// <summary>
      /// Returns each listed object and empties the list.
      /// </summary>
      public void Repo( List<T> objs )
      {
        int count = objs.Count;
        for ( int i = 0; i < count; i++ )
        {
          ReturnObject( objs[ i ] );
        }
        objs.Clear();
      }
    }
  }
}
