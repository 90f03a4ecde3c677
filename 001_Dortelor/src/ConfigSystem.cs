using UnityEngine;
using System.Collections.Generic;

namespace Dortelor
{
public class ConfigSystem
{
	static List<ScriptableObject> Configurations = new List<ScriptableObject>();

	/// <summary>
	/// Returns one shared instance per type, loaded from a Resources asset named by the full type
	/// name, e.g. "Dortelor.CommonConfig". If the asset is missing, a default instance is created
	/// and cached, so later calls return that same default.
	/// </summary>
	public static ConfigType GetConfig<ConfigType>() where ConfigType : ScriptableObject
	{
		lock(Configurations)
		{
			foreach(ScriptableObject config in Configurations)
			{
				// Also matches subclasses of the requested type.
				if(config is ConfigType)
				{
					return (ConfigType)config;
				}
			}

			string typeName = typeof(ConfigType).ToString();
			ConfigType loaded = Resources.Load(typeName) as ConfigType;
			if(loaded == null)
			{
				Debug.Log("[BSDK] Configuration type "+typeName+" not found, creating default settings");
				loaded = ScriptableObject.CreateInstance<ConfigType>();
			}

			Configurations.Add(loaded);
			return loaded;
		}
	}
}
}
