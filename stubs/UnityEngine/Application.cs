// Stand-in for UnityEngine.Application, Debug and Time (the player's paths, log and clock), which
// no registry serves. The host (or a test) sets the paths; until then they follow Unity's layout
// under the working folder. Debug prints to the console and feeds Application.logMessageReceived.
// Time is game time, advanced by the frame loop. Called members only.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum StackTraceLogType
    {
        None,
        ScriptOnly,
        Full
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        private static string _dataPath;
        private static string _streamingAssetsPath;
        private static string _persistentDataPath;
        private static string _temporaryCachePath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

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

        public static string persistentDataPath
        {
            get { return _persistentDataPath ?? Path.Combine(dataPath, "PersistentData"); }
            set { _persistentDataPath = value; }
        }

        public static string temporaryCachePath
        {
            get { return _temporaryCachePath ?? Path.GetTempPath(); }
            set { _temporaryCachePath = value; }
        }

        public static RuntimePlatform platform { get; set; } = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Set by Quit; the host stops when it sees it.</summary>
        public static bool quitRequested { get; set; }

        /// <summary>The last URL that OpenURL was asked to open (no browser here).</summary>
        public static string openedURL { get; private set; }

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
        }

        /// <summary>
        /// An empty body: this stub ignores the setting, unlike Unity, which uses it to choose how
        /// much stack trace its log messages carry; here Log always hands handlers an empty trace
        /// for LogType.Log and Environment.StackTrace for every other type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
        }

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            // As in Unity, a handler that throws is reported and the others still run.
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(message, type == LogType.Log ? "" : Environment.StackTrace, type);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception in a log handler: " + e);
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(Convert.ToString(message), LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Application.Log(Convert.ToString(message), LogType.Warning); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Application.Log(Convert.ToString(message), LogType.Error); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Application.Log(exception.ToString(), LogType.Exception); }

        public static void Assert(bool condition)
        {
            Assert(condition, "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Application.Log(Convert.ToString(message), LogType.Assert);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// Unlike Unity, where this is real time since the player started, this stub returns
        /// unscaledTime, which moves only when the frame loop calls Advance.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
