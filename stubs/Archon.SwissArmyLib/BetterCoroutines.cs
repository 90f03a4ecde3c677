// Stand-in for Archon.SwissArmyLib's BetterCoroutines (coroutines run by id, outside any
// MonoBehaviour), which no registry serves. Start runs a routine to its first yield at once and
// returns its id; from the next frame on, every running routine is stepped once a frame from the
// engine's coroutine loop (after the Updates). A routine may yield null (wait a frame), a wait from
// WaitForSeconds / WaitUntil / WaitWhile, the id of another routine (wait until it ends) or any
// IEnumerator, which runs at once as a child: the parent goes on when the child ends. An exception
// in a routine is logged and drops that routine, as in Unity. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using Archon.SwissArmyLib.Utils;
using UnityEngine;

namespace Archon.SwissArmyLib.Coroutines
{
    public static class BetterCoroutines
    {
        private class Routine
        {
            public int id;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public int lastFrame;
        }

        // By id, so in the order they were started.
        private static readonly SortedDictionary<int, Routine> _running = new SortedDictionary<int, Routine>();
        private static int _nextId = 1;

        static BetterCoroutines()
        {
            Engine.CoroutineUpdate += Update;
            Engine.Cleared += _running.Clear;
        }

        /// <summary>Runs the routine to its first yield and returns its id; Update is the only loop.</summary>
        public static int Start(IEnumerator enumerator, UpdateLoop updateLoop = UpdateLoop.Update)
        {
            var routine = new Routine { id = _nextId++ };
            routine.stack.Push(enumerator);
            _running.Add(routine.id, routine);
            Run(routine);
            return routine.id;
        }

        /// <summary>Ends the routine and its children; false if it was not running.</summary>
        public static bool Stop(int id)
        {
            return _running.Remove(id);
        }

        public static bool IsRunning(int id)
        {
            return _running.ContainsKey(id);
        }

        /// <summary>Waits until this much game time (the sum of Time.deltaTime) has passed, at least a frame.</summary>
        public static IEnumerator WaitForSeconds(float seconds)
        {
            double waited = 0;
            do
            {
                yield return null;
                waited += Time.deltaTime;
            }
            while (waited < seconds);
        }

        /// <summary>Waits a frame, then until the predicate is true, checked once a frame.</summary>
        public static IEnumerator WaitUntil(Func<bool> predicate)
        {
            do
            {
                yield return null;
            }
            while (!predicate());
        }

        /// <summary>Waits a frame, then while the predicate is true, checked once a frame.</summary>
        public static IEnumerator WaitWhile(Func<bool> predicate)
        {
            do
            {
                yield return null;
            }
            while (predicate());
        }

        private static void Update()
        {
            foreach (Routine routine in new List<Routine>(_running.Values))
            {
                // Skips routines stopped during this step, and those started or run this frame.
                if (routine.lastFrame < Engine.frameCount && _running.ContainsKey(routine.id))
                {
                    Run(routine);
                }
            }
        }

        // Resumes the innermost enumerator until something yields a wait; a finished child hands
        // back to its parent at once.
        private static void Run(Routine routine)
        {
            routine.lastFrame = Engine.frameCount;
            try
            {
                while (routine.stack.Count > 0 && _running.ContainsKey(routine.id))
                {
                    IEnumerator top = routine.stack.Peek();
                    if (!top.MoveNext())
                    {
                        routine.stack.Pop();
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is int)
                    {
                        int other = (int)yielded;
                        yielded = WaitWhile(() => IsRunning(other));
                    }
                    var child = yielded as IEnumerator;
                    if (child == null)
                    {
                        return;
                    }
                    routine.stack.Push(child);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            _running.Remove(routine.id);
        }
    }
}
