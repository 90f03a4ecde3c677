/*
 * Holds build settings read from buildconfig.json in StreamingAssets, where Configs maps names to
 * entries and Active names the entry to use. Load must run before any property is read, because
 * each property reads the loaded entry.
 */
using UnityEngine;
using System.Collections.Generic;
using dortelor.tech;
using Newtonsoft.Json;

namespace dortelor.game
{
	public static class BuildConfig
	{
		private class BuildConfigInternal
		{
			public string Active;
			public Dictionary<string,BuildConfigData> Configs;
		}
		
		private class BuildConfigData
		{
			public string HeliosApiKey = "see buildconfig.json";
			public string HeliosAppId = "see buildconfig.json";
			public bool IsDevServer = true;
			public string P4ChangeList = "";
		}

		private static BuildConfigData _data;

		public static string HeliosApiKey
		{ get { return _data.HeliosApiKey; } }

		public static string HeliosAppId
		{ get { return _data.HeliosAppId; } }

		public static bool IsDevServer
		{ get { return _data.IsDevServer; } }

		public static bool IsDevBuild
		{ get { return _data.IsDevServer; } }

		public static string P4ChangeList
		{ get { return _data.P4ChangeList; } }

		public static void Load()
		{
			string text = FileUtil.LoadStreamingAssetsText("buildconfig.json");
			if (text != null)
			{
				BuildConfigInternal ci = JsonConvert.DeserializeObject<BuildConfigInternal>(text);
				
				// Active must be a key in Configs, or the dictionary indexer throws.
				_data = ci.Configs[ci.Active];
			}
			else
			{
				// Without the file, BuildConfigData's field defaults apply.
				_data = new BuildConfigData();
			}
		}

		private static string GetP4ChangeList()
		{
			return "CL" + P4ChangeList;
		}		
	}
}
