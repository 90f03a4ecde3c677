/*
 * A persistent boot object that loads the build configuration on awake. In Start it runs the boot
 * sequence as a coroutine driven by the regular update loop.
 */
using Archon.SwissArmyLib.Async;
using Archon.SwissArmyLib.Coroutines;
using Archon.SwissArmyLib.Utils;
using dortelor.game;
using UnityEngine;

public class BootManager : PersistentSingleton<BootManager>
{
	public string masterSceneName;
	public static BootManager instance;

	protected override void OnAwake()
	{
		BuildConfig.Load();
	}

	private void Start()
	{
		BetterCoroutines.Start(BootFlow.Start(), UpdateLoop.Update);
	}

}
