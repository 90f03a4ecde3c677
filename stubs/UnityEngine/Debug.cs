// Stand-in for UnityEngine.Debug (Unity's log), which no registry serves. It prints to the
// console. Called members only.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
