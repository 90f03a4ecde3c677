/*
 * File helpers that pick a path separator, read a StreamingAssets text file whether it sits on
 * disk or behind a URL, and load a JSON resource into a typed object using level-data converters.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using GameServer;
using Newtonsoft.Json;
using Match3;


namespace dortelor.tech
{
	public static class FileUtil
	{
		/** Get the path separator for the current filesystem */
		public static char GetPathSeparator()
		{
			// Uses whichever separator already appears in the cache path, and falls back to the
			// runtime's own separator when neither appears.
			if(Application.temporaryCachePath.Contains("/"))
				return '/';
			if(Application.temporaryCachePath.Contains("\\"))
				return '\\';
			
			return Path.DirectorySeparatorChar;
		}
		
		/** Load a file from StreamingAssets on all platforms */
		public static string LoadStreamingAssetsText(string filename)
		{
			string path = Path.Combine(Application.streamingAssetsPath, filename);
			string output = null;
			
			// A URL scheme in the path means the file must be fetched with UnityWebRequest; the
			// loop blocks the caller until the request finishes.
			if(path.Contains("://") || path.Contains(":///"))
			{
				var request = UnityWebRequest.Get(path);
				if (request != null)
				{
					request.SendWebRequest();
					while (!request.isDone) {}
					output = request.downloadHandler.text;
					request.Dispose();
				}
			}
			else if(File.Exists (path))
			{
				output = File.ReadAllText(path);
			}
			
			return output;
		}

		public static T LoadJsonFileFromResources<T>(string path) where T : class
		{
			TextAsset textFile = Resources.Load<TextAsset>(path);

			// A fresh reader instance keeps the level converters added next out of the shared
			// ReaderSettings.
			JsonSerializerSettings deserializeSettings = GameServer.SerializerSettings.CreateReaderInstance();
			deserializeSettings.Converters.Add(new GoalConverter());
			deserializeSettings.Converters.Add(new ScoreOverrideConverter());
			deserializeSettings.Converters.Add(new LevelTileConverter());
			return JsonConvert.DeserializeObject<T>(textFile.text,deserializeSettings);
		}
	}
}
