// Stand-in for Unity's web requests (UnityEngine.Networking): reads local files only, completes at once.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        internal virtual void Complete(UnityWebRequest request)
        {
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool streamAudio { get; set; }
        public AudioClip audioClip { get; private set; }

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
        }

        internal override void Complete(UnityWebRequest request)
        {
            // The clip carries only the file name; the read bytes are not decoded into audio,
            // unlike Unity.
            audioClip = new AudioClip { name = Path.GetFileNameWithoutExtension(request.url) };
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Reads a local path or file:// URL at once; anything else fails as no network is used.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url != null && url.StartsWith("file://", StringComparison.Ordinal) ? new Uri(url).LocalPath : url;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                if (downloadHandler != null)
                {
                    downloadHandler.data = File.ReadAllBytes(path);
                    downloadHandler.Complete(this);
                }
            }
            else
            {
                isNetworkError = true;
                error = "Cannot connect to destination host";
            }
            // The file is read before this returns, whereas Unity's request runs in the background
            // over later frames.
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }
}
