// Stand-in for the Unity engine's Application, Screen, QualitySettings and Debug: the persistent data
// folder, the platform from the OS, OpenURL and Quit recorded for the host, the quality level, and the
// console log.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace UnityEngine
{
   public enum RuntimePlatform
   {
      OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13,
      LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
   }

   public enum NetworkReachability
   {
      NotReachable, ReachableViaLocalAreaNetwork
   }

   public static class Application
   {
      /// <summary>ENGINE_PERSISTENT_DATA_PATH if set (read on each access), else ~/.local/share/engine-standin; created if missing.</summary>
      public static string persistentDataPath
      {
         get
         {
            string path = Environment.GetEnvironmentVariable("ENGINE_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(path))
            {
               path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "engine-standin");
            }
            Directory.CreateDirectory(path);
            return path;
         }
      }

      public static RuntimePlatform platform =>
         RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
         RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

      public static bool isEditor => false;

      public static bool isPlaying => true;

      public static NetworkReachability internetReachability =>
         NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

      /// <summary>Nothing is opened: the address is logged and recorded in EngineHost.OpenedUrls.</summary>
      public static void OpenURL(string url)
      {
         Debug.Log("OpenURL: " + url);
         EngineHost.OpenedUrls.Add(url);
      }

      /// <summary>Saves PlayerPrefs and sets EngineHost.QuitRequested; the host ends its loop.</summary>
      public static void Quit()
      {
         PlayerPrefs.Save();
         EngineHost.QuitRequested = true;
      }
   }

   public static class Screen
   {
      public static bool fullScreen { get; set; }
   }

   /// <summary>The current quality level (the engine's quality settings list is not modelled).</summary>
   public static class QualitySettings
   {
      internal static int level;

      public static int GetQualityLevel() => level;

      public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
   }

   public static class Debug
   {
      public static void Log(object message) => Console.WriteLine(message);

      public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

      public static void LogError(object message) => Console.WriteLine("Error: " + message);

      public static void LogException(Exception exception) => Console.WriteLine("Error: " + exception);
   }
}
