// Stand-in for Unity's player services (Screen, PlayerPrefs, Input, Random, SceneManager,
// Assertions), which no registry serves. PlayerPrefs persist to PlayerPrefs.json under
// Application.persistentDataPath; Input is set by whoever drives the frame loop; LoadScene takes
// effect at the end of the frame (Engine). Called members only.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        public static Resolution currentResolution
        {
            // Unlike Unity, which reports the display's own mode, this stub reports the current
            // Screen size with a fixed 60 Hz.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        /// <summary>
        /// Unlike Unity, this stub ignores fullscreen and changes the size at once, whereas Unity
        /// switches once the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class PlayerPrefs
    {
        private static string _file;
        private static Dictionary<string, object> _values;

        private static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != _file)
                {
                    _file = file;
                    _values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
                        : new Dictionary<string, object>();
                }
                return _values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Unlike Unity, which writes to disk on Save or on quit, this stub writes the whole
            // file on every change.
            Save();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            // Unlike Unity, which returns defaultValue for a key stored as another type, this stub
            // converts the stored value through ChangeType, and that conversion can throw.
            return Values.TryGetValue(key, out value) ? (T)System.Convert.ChangeType(value, typeof(T)) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonConvert.SerializeObject(Values));
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        // Buttons held this frame, and those pressed or released since the last frame; set by the
        // driver of the frame loop.
        public static bool[] mouseButtons = new bool[3];
        public static bool[] mouseButtonsDown = new bool[3];
        public static bool[] mouseButtonsUp = new bool[3];

        public static bool GetMouseButton(int button) { return mouseButtons[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp[button]; }

        // Keys pressed since the last frame.
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        // The presses and releases last one frame.
        internal static void EndFrame()
        {
            keysDown.Clear();
            for (int i = 0; i < 3; i++)
            {
                mouseButtonsDown[i] = mouseButtonsUp[i] = false;
            }
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) { _random = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }
        public static float value { get { return (float)_random.NextDouble(); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _random.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(r * System.Math.Cos(angle)), (float)(r * System.Math.Sin(angle)));
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name) : this() { this.name = name; }

        public string name { get; private set; }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            Debug.Assert(condition, message ?? "Assertion failed: value was False");
        }

        public static void IsNotNull(object value, string message = null)
        {
            IsTrue(value != null && !(value is Object && (Object)value == null), message ?? "Assertion failed: value was Null");
        }
    }
}
