using UnityEngine;

/// <summary>
/// One live instance per type. Instance finds the instance in the scene, or creates it on a new
/// GameObject when there is none (so a caller may touch Instance to set the manager up before any
/// scene exists); s_InstanceExists tells whether one is live without creating it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<T>();
			}
			if (s_Instance == null)
			{
				s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return s_Instance;
		}
	}

	protected static bool s_InstanceExists
	{
		get { return s_Instance != null || FindObjectOfType<T>() != null; }
	}

	/// <summary>
	/// Registers this instance; a second one is destroyed and does not run OnAwake.
	/// </summary>
	protected void Awake()
	{
		if (s_Instance != null && s_Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_Instance = (T)this;
		OnAwake();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}
}
