// Stand-in for UnityEngine.Application (the player's paths), which no registry serves. The host
// (or a test) sets the paths; until then they follow Unity's layout under the working folder.
// Called members only.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string _dataPath;
        private static string _streamingAssetsPath;
        private static string _temporaryCachePath;

        public static string dataPath
        {
            get { return _dataPath ?? Directory.GetCurrentDirectory(); }
            set { _dataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return _streamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); }
            set { _streamingAssetsPath = value; }
        }

        public static string temporaryCachePath
        {
            get { return _temporaryCachePath ?? Path.GetTempPath(); }
            set { _temporaryCachePath = value; }
        }
    }
}
