// Stand-in for UnityEngine.Resources (assets loaded by path), which no registry serves. Like Unity,
// it merges every folder named Resources under Application.dataPath; a path names a file there
// without its extension. A file loads as a TextAsset; a missing path gives null. Called members
// only.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static string _foldersRoot;
        private static List<string> _folders;

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string file = Find(path);
            if (file == null)
            {
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) as T;
        }

        private static string Find(string path)
        {
            if (_foldersRoot != Application.dataPath)
            {
                _foldersRoot = Application.dataPath;
                _folders = Directory.EnumerateDirectories(_foldersRoot, "Resources", SearchOption.AllDirectories).ToList();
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
