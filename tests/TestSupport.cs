using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

/// <summary>Temp folders, test data paths, scene building, frames in real time and a small file server on 127.0.0.1 for the tests.</summary>
public static class TestSupport
{
   /// <summary>Adds a component to a new object as a scene does: fields set before it wakes.</summary>
   public static T Add<T>(Action<T> set = null) where T : Component
   {
      GameObject go = new GameObject(typeof(T).Name);
      go.SetActive(false);
      T c = go.AddComponent<T>();
      set?.Invoke(c);
      go.SetActive(true);
      return c;
   }

   /// <summary>Runs frames until done, in real time too (threads, processes and the file watcher need it).</summary>
   public static bool Until(Func<bool> done, int ms = 10000)
   {
      Stopwatch sw = Stopwatch.StartNew();
      while (!done() && sw.ElapsedMilliseconds < ms)
      {
         EngineHost.Step();
         Thread.Sleep(2);
      }
      return done();
   }

   /// <summary>A new empty folder under the system's temp folder.</summary>
   public static string NewTempDir()
   {
      string dir = Path.Combine(Path.GetTempPath(), "ct-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
   }

   /// <summary>Full path of a file in tests/data (copied beside the test assembly).</summary>
   public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

   /// <summary>Points the stand-in's persistent data folder at a new temp folder and returns it.</summary>
   public static string UseNewPersistentDataPath()
   {
      string dir = NewTempDir();
      Environment.SetEnvironmentVariable("ENGINE_PERSISTENT_DATA_PATH", dir);
      return dir;
   }

   /// <summary>Serves the files of a folder over http on 127.0.0.1 until disposed.</summary>
   public sealed class FileServer : IDisposable
   {
      private readonly HttpListener listener = new HttpListener();
      private readonly string root;

      /// <summary>Base URL, ending with '/'.</summary>
      public string Url { get; }

      public FileServer(string root)
      {
         this.root = root;
         for (int attempt = 0; ; attempt++)
         {
            int port = 20000 + System.Random.Shared.Next(20000);
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(Url);
            try { listener.Start(); break; }
            catch (HttpListenerException) when (attempt < 20) { }
         }
         new Thread(serve) { IsBackground = true }.Start();
      }

      private void serve()
      {
         while (listener.IsListening)
         {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            try
            {
               string file = Path.Combine(root, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/')));
               if (File.Exists(file))
               {
                  byte[] data = File.ReadAllBytes(file);
                  ctx.Response.ContentLength64 = data.Length;
                  if (ctx.Request.HttpMethod != "HEAD")
                     ctx.Response.OutputStream.Write(data, 0, data.Length);
               }
               else
               {
                  ctx.Response.StatusCode = 404;
               }
               ctx.Response.Close();
            }
            catch (Exception) { }
         }
      }

      public void Dispose()
      {
         listener.Stop();
         listener.Close();
      }
   }
}
