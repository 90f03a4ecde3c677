// Stand-in for the FMOD low-level API's managed types (namespace FMOD), which no registry serves.
// The game's own FMOD/DEBUG.cs binds two native calls of the FMOD library; it needs these types, and
// its calls reach the native stand-in fmod.c, which Stubs.csproj builds into libfmod.so.
// Called members only.
using System;
using System.Text;

namespace FMOD
{
    /// <summary>Result of every FMOD call.</summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
    }

    /// <summary>The low-level system: a handle that native code writes.</summary>
    public struct System
    {
        public IntPtr handle;
    }

    /// <summary>Debug-log filters and destinations; the game passes them through without naming any.</summary>
    [Flags]
    public enum DEBUG_FLAGS { }

    public enum DEBUG_MODE { }

    public delegate RESULT DEBUG_CALLBACK(DEBUG_FLAGS flags, IntPtr file, int line, IntPtr func, IntPtr message);

    /// <summary>Turns strings into the null-terminated UTF-8 bytes that native calls take.</summary>
    public static class StringHelper
    {
        public sealed class ThreadSafeEncoding : IDisposable
        {
            public byte[] byteFromStringUTF8(string s)
            {
                if (s == null)
                {
                    return null;
                }
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(s) + 1];
                Encoding.UTF8.GetBytes(s, 0, s.Length, bytes, 0);
                return bytes;
            }

            public void Dispose() { }
        }

        /// <summary>A helper for one call; it holds no buffer, so each caller gets its own.</summary>
        public static ThreadSafeEncoding GetFreeHelper()
        {
            return new ThreadSafeEncoding();
        }
    }
}
