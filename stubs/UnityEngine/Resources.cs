// Stand-in for UnityEngine.Resources (assets loaded by path), which no registry serves. Like Unity,
// it merges every folder named Resources under Application.dataPath; a path names a file there
// without its extension. A JSON file whose "$type" names a ScriptableObject or a GameObject view
// gives that object (see Serializer), any other file a TextAsset; a missing path gives null.
// Each asset is loaded once and then shared, as in Unity. Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static string _foldersRoot;
        private static List<string> _folders;
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load<Object>(path);
            var go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return go.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            string file = Find(path);
            if (file == null)
            {
                return null;
            }
            Object asset;
            if (!_loaded.TryGetValue(file, out asset))
            {
                string text = File.ReadAllText(file);
                asset = file.EndsWith(".json") ? AssetOf(text) : null;
                asset = asset ?? new TextAsset(text);
                asset.name = Path.GetFileNameWithoutExtension(file);
                _loaded[file] = asset;
            }
            var go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                return go.GetComponent(typeof(T)) as T;
            }
            return asset as T;
        }

        private static Object AssetOf(string text)
        {
            var reader = new JsonTextReader(new StringReader(text));
            JToken json;
            try
            {
                json = JToken.ReadFrom(reader);
            }
            catch (JsonReaderException)
            {
                return null;
            }
            return json is JObject ? Serializer.LoadAsset((JObject)json) : null;
        }

        private static string Find(string path)
        {
            if (_foldersRoot != Application.dataPath)
            {
                _foldersRoot = Application.dataPath;
                _folders = Directory.EnumerateDirectories(_foldersRoot, "Resources", SearchOption.AllDirectories).ToList();
                _loaded.Clear();
            }
            foreach (string folder in _folders)
            {
                string full = Path.Combine(folder, path);
                string dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir))
                {
                    continue;
                }
                string name = Path.GetFileName(full);
                string file = Directory.EnumerateFiles(dir, name + ".*")
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"));
                if (file != null)
                {
                    return file;
                }
            }
            return null;
        }
    }
}
