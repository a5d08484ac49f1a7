// Stand-in for UnityEngine.AsyncOperation and UnityEngine.Networking's UnityWebRequest for LOCAL files only (file://
// URIs or plain paths; any other scheme fails with a connection error). The file is really read; the request
// completes on the next frame. Audio: WAV is decoded from its header; other formats (mp3, ogg, ...) end in
// DataProcessingError as unsupported. A missing file ends in ConnectionError.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// AsyncOperation here offers only isDone, while Unity's also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; private set; }

        internal void Complete() => isDone = true;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// This stub's Result has no ProtocolError (3), which Unity's enum has between
        /// ConnectionError and DataProcessingError, so a request here ends only in Success,
        /// ConnectionError or DataProcessingError.
        /// </summary>
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            DataProcessingError = 4
        }

        private UnityWebRequestAsyncOperation _operation;

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its instance cannot be reused");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            Engine.AfterFrames(1, Run);
            return _operation;
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's releases the request's resources and,
        /// by default, disposes its download handler as well.
        /// </summary>
        public void Dispose() { }

        private void Run()
        {
            string path = url;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                if (!uri.IsFile)
                {
                    Finish(Result.ConnectionError, "Cannot connect to destination host");
                    return;
                }
                path = uri.LocalPath;
            }
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }
            string failure = downloadHandler?.Receive(data, path);
            Finish(failure == null ? Result.Success : Result.DataProcessingError, failure);
        }

        private void Finish(Result outcome, string message)
        {
            result = outcome;
            error = message;
            _operation.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        /// <summary>Takes the file's bytes; returns an error message, or null on success.</summary>
        internal abstract string Receive(byte[] data, string path);

        public void Dispose() { }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType _audioType;

        public DownloadHandlerAudioClip(string uri, AudioType audioType) => _audioType = audioType;

        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www.downloadHandler is not DownloadHandlerAudioClip handler)
            {
                throw new InvalidOperationException("The request has no DownloadHandlerAudioClip");
            }
            return handler.audioClip;
        }

        internal override string Receive(byte[] data, string path)
        {
            if (_audioType != AudioType.UNKNOWN && _audioType != AudioType.WAV)
            {
                return $"Unsupported audio type {_audioType} (the stand-in decodes WAV only)";
            }
            audioClip = AudioClip.FromWav(data, Path.GetFileNameWithoutExtension(path));
            return audioClip == null ? "Unsupported or invalid audio data (the stand-in decodes WAV only)" : null;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
