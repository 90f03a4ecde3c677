/*
 * Runs startup in a fixed order and raises an event after each stage. All the work happens on the
 * enumerator's first step, which then ends.
 */
using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using Archon.SwissArmyLib.Utils;
using dortelor.game;

public static class BootFlow
{
    public static IEnumerator Start()
    {
	    EventManager.Raise(new GameEvents.BootStartedEvent());

        // Tuning.Init runs before InitGameServer, whose card merge reads from Tuning.cards.
        Tuning.Init();
        EventManager.Raise(new GameEvents.TuningLoadedEvent());
		GameServerManager.Instance.InitGameServer();
		EventManager.Raise(new GameEvents.GameServerReadyEvent());

	    EventManager.Raise(new GameEvents.BootCompleteEvent());
	    
	    yield break;
    }
}
