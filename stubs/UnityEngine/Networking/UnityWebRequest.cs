// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity's web requests), which no registry
// serves. There is no outside network: it reads file:// URLs and asks servers on this machine
// (localhost, 127.0.0.1, [::1]); any other host fails with Unity's "Cannot resolve destination
// host" error. A request completes within SendWebRequest. Called members only.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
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

        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Uri uri = new Uri(url);
            try
            {
                if (uri.IsFile)
                {
                    downloadHandler.text = File.ReadAllText(uri.LocalPath);
                }
                else if (uri.IsLoopback)
                {
                    downloadHandler.text = _http.GetStringAsync(uri).GetAwaiter().GetResult();
                }
                else
                {
                    error = "Cannot resolve destination host";
                }
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException || e is UnauthorizedAccessException || TaskCanceled(e))
            {
                error = e.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>Frees the request; nothing native is held here.</summary>
        public void Dispose()
        {
        }

        private static bool TaskCanceled(Exception e)
        {
            return e is System.Threading.Tasks.TaskCanceledException;
        }
    }

    /// <summary>What SendWebRequest returns for a coroutine to yield; the request is done by then.</summary>
    public class UnityWebRequestAsyncOperation
    {
        public bool isDone { get { return true; } }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
