/*
 * Stops the coroutine held in a nullable id if it is still running, warns when stopping fails, and
 * then clears the id.
 */
using Archon.SwissArmyLib.Coroutines;
using UnityEngine;

public static class BetterCoroutinesUtil {
    public static void AttemptStop (ref int? id) {
        if (id != null) {
            if (BetterCoroutines.IsRunning(id.Value)) {
                if (!BetterCoroutines.Stop(id.Value)) {
                    Debug.LogWarning("Couldn't stop Coroutine " + id + "!");
                }
            }
            id = null;
        }
    }
}
