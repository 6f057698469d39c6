// Stand-in for the Unity engine's PlayerPrefs: typed keys kept in "PlayerPrefs.txt" under
// Application.persistentDataPath (one "key=t:value" a line, '\', '=' and line breaks escaped), loaded
// on first use (again after EngineHost.Reset) and written by Save and on quit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
   public static class PlayerPrefs
   {
      private static Dictionary<string, string> values;

      /// <summary>
      /// Unity keeps PlayerPrefs in a per-platform store, such as the registry on Windows, while
      /// this stub keeps them in a text file under the persistent data path.
      /// </summary>
      private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

      private static Dictionary<string, string> Values
      {
         get
         {
            if (values == null)
            {
               values = new Dictionary<string, string>();
               if (File.Exists(FilePath))
               {
                  foreach (string line in File.ReadAllLines(FilePath))
                  {
                     int pos = 0;
                     string key = Unescape(line, ref pos, true);
                     if (pos < line.Length) values[key] = Unescape(line, ref pos, false);
                  }
               }
            }
            return values;
         }
      }

      internal static void Unload() => values = null;

      private static string Get(string key, char type) =>
         Values.TryGetValue(key, out string v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;

      public static int GetInt(string key, int defaultValue = 0) =>
         int.TryParse(Get(key, 'i'), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

      public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;

      public static void SetInt(string key, int value) => Values[key] = "i:" + value.ToString(CultureInfo.InvariantCulture);

      public static void SetString(string key, string value) => Values[key] = "s:" + value;

      public static bool HasKey(string key) => Values.ContainsKey(key);

      public static void Save() =>
         File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "=" + Escape(kv.Value)));

      private static string Escape(string s) =>
         s.Replace("\\", "\\\\").Replace("=", "\\=").Replace("\n", "\\n").Replace("\r", "\\r");

      /// <summary>Reads from pos to the end of the line, or (key) to the first unescaped '='.</summary>
      private static string Unescape(string line, ref int pos, bool key)
      {
         StringBuilder sb = new StringBuilder();
         for (; pos < line.Length; pos++)
         {
            char c = line[pos];
            if (c == '\\' && pos + 1 < line.Length)
            {
               c = line[++pos];
               sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            else if (key && c == '=')
            {
               pos++;
               return sb.ToString();
            }
            else
            {
               sb.Append(c);
            }
         }
         return sb.ToString();
      }
   }
}
