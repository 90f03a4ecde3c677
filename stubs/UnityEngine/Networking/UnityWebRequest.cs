// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity's web requests), which no registry
// serves. There is no outside network: it reads file:// URLs, at once. Called members only.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private readonly string url;

        private UnityWebRequest(string url)
        {
            this.url = url;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public bool isDone { get; private set; }

        public DownloadHandler downloadHandler { get; private set; }

        public void SendWebRequest()
        {
            Uri uri = new Uri(url);
            if (uri.IsFile && File.Exists(uri.LocalPath))
            {
                downloadHandler.text = File.ReadAllText(uri.LocalPath);
            }
            isDone = true;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
