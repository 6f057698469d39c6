using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Base for various helper functions.</summary>
   public abstract class BaseHelper
   {
      #region Variables

      private static readonly char[] lineEndings = { '\r', '\n' };

      #endregion


      #region Properties

      /// <summary>Checks if an Internet connection is available.</summary>
      /// <returns>True if an Internet connection is available.</returns>
      public static bool isInternetAvailable => Application.internetReachability != NetworkReachability.NotReachable;

      /// <summary>Checks if the current platform is Windows.</summary>
      /// <returns>True if the current platform is Windows.</returns>
      public static bool isWindowsPlatform => Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;

      /// <summary>Checks if the current platform is Windows based (Windows standalone or WSA).</summary>
      /// <returns>True if the current platform is Windows based.</returns>
      public static bool isWindowsBasedPlatform => isWindowsPlatform || Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerARM;

      /// <summary>Checks if the current platform is macOS.</summary>
      /// <returns>True if the current platform is macOS.</returns>
      public static bool isMacOSPlatform => Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;

      /// <summary>Checks if the current platform is Linux.</summary>
      /// <returns>True if the current platform is Linux.</returns>
      public static bool isLinuxPlatform => Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.LinuxEditor;

      /// <summary>Checks if the current platform is Android.</summary>
      /// <returns>True if the current platform is Android.</returns>
      public static bool isAndroidPlatform => Application.platform == RuntimePlatform.Android;

      /// <summary>Checks if the current platform is WebGL.</summary>
      /// <returns>True if the current platform is WebGL.</returns>
      public static bool isWebPlatform => Application.platform == RuntimePlatform.WebGLPlayer;

      /// <summary>Checks if the current build target uses IL2CPP.</summary>
      /// <returns>True if the current build target uses IL2CPP.</returns>
      public static bool isIL2CPP
      {
         get
         {
#if ENABLE_IL2CPP
            return true;
#else
            return false;
#endif
         }
      }

      /// <summary>Checks if we are inside the Editor and not in play mode.</summary>
      /// <returns>True if we are inside the Editor and not in play mode.</returns>
      public static bool isEditorMode => Application.isEditor && !Application.isPlaying;

      #endregion


      #region Public methods

      /// <summary>Checks if the URL is valid (http, https, ftp or file).</summary>
      /// <param name="url">URL to check</param>
      /// <returns>True if the URL is valid.</returns>
      public static bool isValidURL(string url)
      {
         return !string.IsNullOrEmpty(url) &&
                (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                 url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                 url.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ||
                 url.StartsWith("file://", StringComparison.OrdinalIgnoreCase));
      }

      /// <summary>Validates a given path and adds a delimiter at the end.</summary>
      /// <param name="path">Path to validate</param>
      /// <returns>Valid path with the platform's separators and a trailing separator.</returns>
      public static string ValidatePath(string path)
      {
         if (string.IsNullOrEmpty(path))
            return path;

         string result = path.Trim().Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

         if (!result.EndsWith(Path.DirectorySeparatorChar.ToString()))
            result += Path.DirectorySeparatorChar;

         return result;
      }

      /// <summary>Turns a file path into a valid URL ("file://..."); a URL is returned unchanged.</summary>
      /// <param name="path">File path or URL</param>
      /// <returns>Valid URL for the path.</returns>
      public static string ValidURLFromFilePath(string path)
      {
         if (string.IsNullOrEmpty(path) || isValidURL(path))
            return path;

         string result = path.Trim().Replace('\\', '/');

         // A Windows drive path ("C:/...") needs a third slash: "file:///C:/...".
         return (result.StartsWith("/") ? "file://" : "file:///") + result;
      }

      /// <summary>Find files inside a path.</summary>
      /// <param name="path">Path to find the files</param>
      /// <param name="isRecursive">Recursive search (default: false, optional)</param>
      /// <param name="extensions">Extensions for the file search, e.g. "mp3" or "aif*" (default: all, optional)</param>
      /// <returns>Returns array of the found files inside the path. Zero length array when an error occured.</returns>
      public static string[] GetFiles(string path, bool isRecursive = false, params string[] extensions)
      {
         try
         {
            SearchOption option = isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            if (extensions == null || extensions.Length == 0)
               return Directory.GetFiles(path, "*", option);

            return extensions.SelectMany(ext => Directory.GetFiles(path, "*." + ext, option)).Distinct().ToArray();
         }
         catch (Exception ex)
         {
            Debug.LogWarning("Could not scan the path for files: " + ex);
         }

         return Array.Empty<string>();
      }

      /// <summary>Split the given text to lines and return it as list; empty lines are dropped.</summary>
      /// <param name="text">Complete text fragment</param>
      /// <param name="ignoreCommentedLines">Ignore commented lines, starting with '#' (default: false, optional)</param>
      /// <returns>Splitted lines as list</returns>
      public static List<string> SplitStringToLines(string text, bool ignoreCommentedLines = false)
      {
         List<string> result = new List<string>();

         if (string.IsNullOrEmpty(text))
         {
            Debug.LogWarning("Parameter 'text' is null or empty!" + Environment.NewLine + "=> 'SplitStringToLines()' will return an empty string list.");
         }
         else
         {
            foreach (string line in text.Split(lineEndings, StringSplitOptions.RemoveEmptyEntries))
            {
               if (string.IsNullOrWhiteSpace(line) || ignoreCommentedLines && line.TrimStart().StartsWith("#"))
                  continue;

               result.Add(line);
            }
         }

         return result;
      }

      /// <summary>Format seconds to "[h:]mm:ss".</summary>
      /// <param name="seconds">Time in seconds</param>
      /// <returns>Formatted time, with hours only if there are any.</returns>
      public static string FormatSecondsToHourMinSec(double seconds)
      {
         string sign = seconds < 0 ? "-" : string.Empty;
         int total = (int)Math.Abs(seconds);
         int hours = total / 3600;
         int minutes = total / 60 % 60;
         int secs = total % 60;

         return sign + (hours > 0 ? $"{hours}:{minutes:00}:{secs:00}" : $"{minutes:00}:{secs:00}");
      }

      /// <summary>Format byte-values to Human-Readable-Form (HRF).</summary>
      /// <param name="bytes">Value in bytes</param>
      /// <returns>Formatted byte-value in HRF, e.g. "4.2 MB".</returns>
      public static string FormatBytesToHRF(long bytes)
      {
         string[] sizes = { "B", "KB", "MB", "GB", "TB" };
         double len = bytes;
         int order = 0;

         while (len >= 1024 && order < sizes.Length - 1)
         {
            order++;
            len /= 1024;
         }

         return $"{len.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} {sizes[order]}";
      }

      /// <summary>Validates a server certificate of a web request: accepted if it has no SSL policy errors.</summary>
      public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
      {
         return sslPolicyErrors == SslPolicyErrors.None;
      }

      #endregion
   }
}
