// Stands in for the engine's web requests (UnityEngine.Networking.UnityWebRequest, its async operation,
// DownloadHandler, DownloadHandlerBuffer, DownloadHandlerAudioClip, UnityWebRequestMultimedia).
// An HTTP status >= 400 (or a missing file) sets isHttpError, a failed transfer isNetworkError; both set
// error. Audio that cannot be decoded sets error only, and DownloadHandlerAudioClip.GetContent gives null.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
   public class UnityWebRequest : IDisposable
   {
      private volatile bool done;
      private UnityWebRequestAsyncOperation operation;

      public UnityWebRequest(string url, string method)
      {
         this.url = url;
         this.method = method;
      }

      public string url { get; set; }
      public string method { get; set; }
      /// <summary>Seconds; 0 means no timeout.</summary>
      public int timeout { get; set; }
      public DownloadHandler downloadHandler { get; set; }
      public long responseCode { get; private set; }
      public string error { get; private set; }
      public bool isNetworkError { get; private set; }
      public bool isHttpError => responseCode >= 400;
      public bool isDone => done;

      public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

      public UnityWebRequestAsyncOperation SendWebRequest()
      {
         if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
         operation = new UnityWebRequestAsyncOperation(this);
         WebFetch.Run(url, timeout, result =>
         {
            responseCode = result.Code;
            isNetworkError = result.NetworkError;
            error = result.Error;
            if (downloadHandler != null)
            {
               downloadHandler.bytes = result.Bytes;
               if (error == null) error = downloadHandler.Process();
            }
            done = true;
         });
         return operation;
      }

      /// <summary>The older name of SendWebRequest.</summary>
      public UnityWebRequestAsyncOperation Send() => SendWebRequest();

      public void Dispose() { }
   }

   public class UnityWebRequestAsyncOperation : AsyncOperation
   {
      internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

      public UnityWebRequest webRequest { get; }
      public override bool isDone => webRequest.isDone;
      public override float progress => webRequest.isDone ? 1f : 0f;
   }

   public abstract class DownloadHandler
   {
      internal byte[] bytes;

      public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);

      /// <summary>Works on the received bytes of a successful request; returns an error or null.</summary>
      internal virtual string Process() => null;
   }

   public sealed class DownloadHandlerBuffer : DownloadHandler { }

   public sealed class DownloadHandlerAudioClip : DownloadHandler
   {
      private readonly AudioClip clip;
      private readonly AudioType type;

      public DownloadHandlerAudioClip(string url, AudioType audioType)
      {
         type = audioType;
         clip = new AudioClip(Path.GetFileNameWithoutExtension(url ?? string.Empty));
      }

      /// <summary>The decoded clip, or null while loading or when decoding failed.</summary>
      public AudioClip audioClip => clip.loadState == AudioDataLoadState.Loaded ? clip : null;

      public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;

      internal override string Process() => PcmDecoder.DecodeInto(clip, bytes, type);
   }

   public static class UnityWebRequestMultimedia
   {
      public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
         new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
   }
}
