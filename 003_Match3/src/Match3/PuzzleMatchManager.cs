using dortelor.tech;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The one manager that outlives scene loads (Loader makes it when none exists): it holds the
    /// game configuration, the coins, and whether the last finished puzzle unlocked the next one.
    /// </summary>
    public class PuzzleMatchManager : MonoBehaviour
    {
        public static PuzzleMatchManager instance;

        [HideInInspector]
        public GameConfiguration gameConfig;

        public CoinsSystem coinsSystem;

        [HideInInspector]
        public bool unlockedNextLevel;

        private void Awake()
        {
            // A second copy (the prefab placed in a reloaded scene) removes itself.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            gameConfig = FileUtil.LoadJsonFileFromResources<GameConfiguration>("game_configuration");

            if (coinsSystem == null)
            {
                coinsSystem = GetComponent<CoinsSystem>();
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
