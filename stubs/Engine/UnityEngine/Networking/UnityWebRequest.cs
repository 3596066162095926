// Stand-in for UnityEngine.Networking.UnityWebRequest: a real HTTP GET on another thread, yielded on as an AsyncOperation.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 30 seconds. Unity's default timeout of 0 sets no
        /// limit.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isError { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
        }

        public AsyncOperation Send()
        {
            var op = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await _client.GetAsync(url))
                    {
                        var data = await response.Content.ReadAsByteArrayAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            if (downloadHandler != null)
                            {
                                downloadHandler.data = data;
                            }
                        }
                        else
                        {
                            error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    isError = true;
                    error = e.GetBaseException().Message;
                }
                op.isDone = true;
            });
            return op;
        }

        /// <summary>
        /// Nothing is released here. Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // The downloaded PNG as a texture; null if it was none.
        public Texture2D texture
        {
            get { return Texture2D.FromPng(data); }
        }
    }
}
