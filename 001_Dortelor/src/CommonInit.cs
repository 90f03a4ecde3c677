using UnityEngine;

namespace Dortelor
{
    public class CommonInit
    {
        private static void InitConfigFiles()
        {
            ConfigSystem.GetConfig<CommonConfig>();
        }
        
        /// <summary>
        /// Runs before the first scene's objects are awakened. The config is loaded and cached
        /// first, so it is ready for anything reached through Instance; the Instance result itself
        /// is discarded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitBeforeSceneLoad()
        {
            InitConfigFiles();
            
            // init quality setting manager
            _ = QualitySettingsManager.Instance;
        }
        
        // Note: can also use [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        // if you need to do something after initial scene loaded.
        // BeforeSceneLoad is synchronous, but AfterSceneLoad is called on the following frame.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitAfterSceneLoad()
        {
        }
    }
}
