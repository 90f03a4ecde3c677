/*
 * Forwards to Debug.Log; calls compile away in files where USE_LOGGER is not defined.
 */
using System.Diagnostics;
using UnityEngine;

public static class MyLogger
{
    [Conditional("USE_LOGGER")]
    public static void Log(string text)
    {
        UnityEngine.Debug.Log(text);
    }
}
