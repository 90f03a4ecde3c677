/*
 * A Singleton that, after the base Awake, keeps its GameObject across scene loads.
 */
using UnityEngine;

public class PersistentSingleton<T> : Singleton<T> where T : Singleton<T> 
{
	protected void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}
}
