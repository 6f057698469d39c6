// Stands in for the engine's web transport behind UnityWebRequest and WWW: http(s):// through HttpClient
// on a background task, file:// (or a plain absolute path) from the disk. With simulated time
// (EngineHost.RealTime false) a frame ends only once the requests sent in it are finished, so a request
// is done one frame after it was sent, however long the network takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
   internal sealed class WebResult
   {
      public long Code;
      public byte[] Bytes = Array.Empty<byte>();
      public string Error;
      public bool NetworkError;
   }

   internal static class WebFetch
   {
      private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
      private static readonly List<Task> pending = new List<Task>();

      static WebFetch()
      {
         EngineHost.FrameEnded += _ =>
         {
            if (EngineHost.RealTime) return;
            Task[] waiting;
            lock (pending)
            {
               waiting = pending.ToArray();
               pending.Clear();
            }
            Task.WaitAll(waiting);
         };
      }

      /// <summary>Fetches the url (timeout in seconds, 0 = none) and hands the result to done, on a background task.</summary>
      public static void Run(string url, int timeout, Action<WebResult> done)
      {
         Task task = Task.Run(async () =>
         {
            var result = new WebResult();
            try
            {
               if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
               {
                  result.NetworkError = true;
                  result.Error = "Malformed URL";
               }
               else if (uri.IsFile)
               {
                  if (File.Exists(uri.LocalPath))
                  {
                     result.Code = 200;
                     result.Bytes = await File.ReadAllBytesAsync(uri.LocalPath);
                  }
                  else
                  {
                     result.Code = 404;
                     result.Error = "HTTP/1.1 404 Not Found";
                  }
               }
               else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
               {
                  using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                  using (HttpResponseMessage response = await client.GetAsync(uri, cts.Token))
                  {
                     result.Code = (long)response.StatusCode;
                     result.Bytes = await response.Content.ReadAsByteArrayAsync(cts.Token);
                     if (result.Code >= 400) result.Error = "HTTP/1.1 " + result.Code + " " + response.ReasonPhrase;
                  }
               }
               else
               {
                  result.NetworkError = true;
                  result.Error = "Unsupported Protocol";
               }
            }
            catch (OperationCanceledException)
            {
               result = new WebResult { NetworkError = true, Error = "Request timeout" };
            }
            catch (Exception ex)
            {
               result = new WebResult { NetworkError = true, Error = "Cannot connect to destination host (" + ex.Message + ")" };
            }
            done(result);
         });
         lock (pending) pending.Add(task);
      }
   }
}
