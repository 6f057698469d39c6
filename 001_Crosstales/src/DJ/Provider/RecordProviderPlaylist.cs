/*
 * Loads records from a playlist named by URL. The URL's ending chooses M3U or PLS parsing, the
 * file is fetched with UnityWebRequest inside a coroutine, and each parsed entry becomes a Record.
 * Only records with a known Format are kept, and onRecordsChange announces the result once parsing
 * ends. Awake restores the URL that OnDestroy saved under a uid-based key, and Update reloads when
 * the URL differs from the snapshot in currentUrl.
 */
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Crosstales.DJ.Provider
{
   /// <summary>Record provider for playlists.</summary>
   [HelpURL("https://docs.example/DJ/api/record_provider_playlist.html")]
   public class RecordProviderPlaylist : BaseRecordProviderDB
   {
      #region Variables

      /// <summary>URL to a playlist file containing the records.</summary>
      [Header("Specific Settings")]
      [Tooltip("URL to a playlist file containing the records.")]
      public string URL;

      /// <summary>
      /// Last detected playlist format. It starts as M3U and is kept when the URL ends in none of
      /// .pls, .m3u or .m3u8.
      /// </summary>
      private PlayListFormat format = PlayListFormat.M3U;

      private string KEY_URL;

      /// <summary>
      /// Request timeout in seconds, the unit UnityWebRequest.timeout uses.
      /// </summary>
      private const int timeout = 20;

      /// <summary>
      /// URL as of the last Awake, Load or load; Update compares the live URL with it.
      /// </summary>
      private string currentUrl = string.Empty;


      /// <summary>
      /// Shared separator arrays, so the parsers do not allocate a new one for each line.
      /// </summary>
      private static readonly char[] splitCharColon = { ':' };
      private static readonly char[] splitCharComma = { ',' };
      private static readonly char[] splitCharEquals = { '=' };

      #endregion


      #region Properties

      /// <summary>Current URL.</summary>
      public string CurrentURL
      {
         get => URL;
         set => URL = value;
      }

      /// <summary>Playlist format (based on file extension).</summary>
      /// <returns>Playlist format.</returns>
      public PlayListFormat Format
      {
         // For example, a URL ending in .PLS gives PLS because case is ignored, while one ending
         // in .txt returns the last detected format, or M3U if none was found yet.
         get
         {
            if (!string.IsNullOrEmpty(URL))
            {
               if (URL.EndsWith(".pls", StringComparison.OrdinalIgnoreCase))
               {
                  format = PlayListFormat.PLS;
               }
               else if (URL.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase) || URL.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase))
               {
                  format = PlayListFormat.M3U;
               }
            }
            else
            {
               // The previous format is still returned after the warning.
               Debug.LogWarning("'URL' is null or empty! Could not determine playlist format!");
            }

            return format;
         }
      }

      #endregion


      #region MonoBehaviour methods

      public void Awake()
      {
         // One key per instance, for example DJ_CFG_7_URL for a uid of 7.
         KEY_URL = "DJ_CFG_" + uid + "_URL";

         if (CTPlayerPrefs.HasKey(KEY_URL))
         {
            URL = CTPlayerPrefs.GetString(KEY_URL);
         }

         // The snapshot is taken here so the restored URL alone does not trigger a load on the
         // first Update.
         currentUrl = URL;
      }

      public void Update()
      {
         // Read as (AutoUpdate outside the editor) or (AutoUpdateInEditor inside it); unlike the
         // path provider, this one has no web-platform check.
         if (AutoUpdate && !BaseHelper.isEditorMode || AutoUpdateInEditor && BaseHelper.isEditorMode)
         {
            if (!currentUrl.Equals(URL))
            {
               isChanged = true;
               Load(false);
            }
         }
      }

      public override void OnDestroy()
      {
         // Stored for the next Awake of an instance with the same uid.
         CTPlayerPrefs.SetString(KEY_URL, URL);

         base.OnDestroy();
      }

      #endregion


      #region Public methods

      public override void Load(bool forceReload = false)
      {
        // Updating the snapshot first stops Update from starting another load for the same URL.
        currentUrl = URL;

         base.Load(forceReload);
      }

      #endregion


      #region Protected methods

      protected override void load()
      {
        currentUrl = URL;

         // Format is read at call time, so the URL's current ending picks the parser, and anything
         // that is not M3U goes to the PLS reader.
         StartCoroutine(Format == PlayListFormat.M3U ? readFileM3U() : readFilePLS());
      }

      #endregion
      

      #region Private methods

      /// <summary>
      /// Downloads the playlist text and passes it to parseM3U. Surrounding spaces are trimmed from
      /// the URL for the request, but the error message shows it untrimmed.
      /// </summary>
      private IEnumerator readFileM3U()
      {
         isReady = false;
         loading = true;

         if (!string.IsNullOrEmpty(URL))
         {
            if (Config.DEBUG)
               Debug.Log("URL: " + URL);

            using (UnityWebRequest www = UnityWebRequest.Get(URL.Trim()))
            {
                www.timeout = timeout;
                www.downloadHandler = new DownloadHandlerBuffer();

                // The coroutine resumes once the request finishes or gives up after timeout
                // seconds.
                yield return www.SendWebRequest();

                // Only a response that is neither an HTTP nor a network error is parsed; otherwise
                // the error goes to the error callback and Records stays as it was.
                if (!www.isHttpError && !www.isNetworkError)
               {
                  parseM3U(www.downloadHandler.text);
               }
               else
               {
                  errorMessage = "Could not load playlist file: '" + URL + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                  Debug.LogError(errorMessage);
                  onErrorProvider(errorMessage);
               }
            }
         }
         else
         {
            // An empty URL only logs a warning, and no records change is announced.
            Debug.LogWarning("'Url' is null or empty!"  + Environment.NewLine + "Please add a valid url.");
         }
      }

      /// <summary>
      /// Only an #EXTM3U header is accepted. An #EXTINF line takes the next line as its path unless
      /// that line is another #EXTINF, in which case the entry gets no path and is dropped, and that
      /// line is read as the next entry.
      /// </summary>
      private void parseM3U(string text)
      {
         if (!string.IsNullOrEmpty(text))
         {
            List<string> lines = BaseHelper.SplitStringToLines(text);

            if (lines.Count > 0)
            {
               // Records is cleared before the header check, so a file with a wrong first line
               // ends with an empty list and still announces a change.
               Records.Clear();

               for (int ii = 0; ii < lines.Count; ii++)
               {
                  string line = lines[ii].Trim();

                  // The header has to be the very first line; anything else stops parsing at once.
                  if (ii == 0 && !line.CTEquals("#EXTM3U"))
                  {
                     Debug.LogWarning("File is not in the M3U-format: '" + line + "'");
                     break;
                  }

                  // Header lines are skipped, and every other line begins a new entry.
                  if (!line.CTContains("#EXTM3U"))
                  {
                     M3UEntry entry = new M3UEntry();

                     if (line.CTContains("#EXTINF"))
                     {
                        // Split at the first colon only, so a title may contain ':'.
                        string[] parts = line.Split(splitCharColon, 2, StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Length > 1)
                        {
                           // "#EXTINF:123,Song" becomes Length 123 and Title "Song". Commas after
                           // the first stay in the title, and a line with no title leaves Length
                           // at 0.
                           string[] info = parts[1].Split(splitCharComma, 2, StringSplitOptions.RemoveEmptyEntries);

                           if (info.Length > 1)
                           {
                              int.TryParse(info[0], out entry.Length);
                              entry.Title = info[1];
                           }
                        }

                        // For example, the lines "#EXTINF:5,A" and "a.mp3" make one entry with
                        // path a.mp3, and the path line is consumed; an #EXTINF on the final line
                        // gets no path.
                        if (ii + 1 < lines.Count)
                        {
                           ii++;
                           // The path line is taken without trimming.
                           line = lines[ii];

                           if (!line.CTContains("#EXTINF"))
                           {
                              entry.FilePath = line;
                           }
                           else
                           {
                              // Stepping back lets the loop's own increment land on that #EXTINF
                              // line again.
                              ii--;
                           }
                        }

                     }
                     else if (!string.IsNullOrEmpty(line))
                     {
                        // Any other non-empty line, other # lines included, becomes a bare path
                        // with no title and a Length of 0, and the Format check below decides
                        // whether it is kept.
                        entry.FilePath = line;
                     }

                     if (!string.IsNullOrEmpty(entry.FilePath))
                     {
                        Record record = new Record(entry, LoadTag, ReadFileSize);

                        // Entries whose Record has the UNKNOWN format are dropped, with a log line
                        // only when debugging is on.
                        if (record.Format != AudioFormat.UNKNOWN)
                        {
                           Records.Add(record);

                           if (BaseConstants.DEV_DEBUG)
                              Debug.Log("Record added: " + record);
                        }
                        else if (Config.DEBUG)
                        {
                           Debug.LogWarning("Record was invalid: " + record);
                        }
                     }
                  }
               }

               // Announced once, after every line has been read.
               onRecordsChange();
            }
            else
            {
               Debug.LogWarning("Url'" + URL + "' does not contain records!");
            }
         }
         else
         {
            Debug.LogWarning("'text' is null!");
         }
      }

      /// <summary>
      /// Same download flow as readFileM3U, ending in parsePLS.
      /// </summary>
      private IEnumerator readFilePLS()
      {
         isReady = false;
         loading = true;

         if (!string.IsNullOrEmpty(URL))
         {
            if (Config.DEBUG)
               Debug.Log("URL: " + URL);

            using (UnityWebRequest www = UnityWebRequest.Get(URL.Trim()))
            {
                www.timeout = timeout;
                www.downloadHandler = new DownloadHandlerBuffer();

                yield return www.SendWebRequest();

                if (!www.isHttpError && !www.isNetworkError)
               {
                  parsePLS(www.downloadHandler.text);
               }
               else
               {
                  errorMessage = "Could not load playlist file: '" + URL + "'" + Environment.NewLine + www.error + Environment.NewLine + "Did you set the correct 'Url'?";
                  Debug.LogError(errorMessage);
                  onErrorProvider(errorMessage);
               }
            }
         }
         else
         {
            Debug.LogWarning("'Url' is null or empty!" + Environment.NewLine + "Please add a valid url.");
         }
      }

      /// <summary>
      /// Reads entries that start at a line containing file, followed by an optional title and
      /// length in either order. Values are taken after the first '=', except length, which splits
      /// at every '=' and uses the second part. ii moves only past lines it used, so an unrelated
      /// line after a file line is looked at again by the main loop.
      /// </summary>
      private void parsePLS(string text)
      {
         if (!string.IsNullOrEmpty(text))
         {
            List<string> lines = BaseHelper.SplitStringToLines(text, true);

            if (lines.Count > 0)
            {
               Records.Clear();

               int ii = 0;
               while (ii < lines.Count)
               {
                  string line = lines[ii].Trim();

                  // The first line has to be [playlist]; otherwise parsing stops, and the emptied
                  // list is still announced.
                  if (ii == 0 && !line.CTEquals("[playlist]"))
                  {
                     Debug.LogWarning("File is not in the PLS-format!");
                     break;
                  }

                  if (line.CTContains("file"))
                  {
                     // Marks where the entry started, so the loop can tell whether any following
                     // line was consumed.
                     int fileLine = ii;
                     PLSEntry entry = new PLSEntry();
                     // Split at the first '=' only, so a path keeps a URL query value.
                     string[] fileParts = line.Split(splitCharEquals, 2, StringSplitOptions.RemoveEmptyEntries);

                     if (fileParts.Length > 1)
                     {
                        entry.FilePath = fileParts[1];

                        // Trace for File1=a.mp3, Title1=A and Length1=180 at indexes 1 to 3: the
                        // path is a.mp3, ii moves to the title and then to the length, reads 180
                        // and steps to 4, so the next pass starts after the entry.
                        if (ii + 1 < lines.Count)
                        {
                           ii++;

                           line = lines[ii];

                           if (line.CTContains("title"))
                           {
                              string[] titleParts = line.Split(splitCharEquals, 2, StringSplitOptions.RemoveEmptyEntries);

                              if (titleParts.Length > 1)
                              {
                                 entry.Title = titleParts[1];

                                 if (ii + 1 < lines.Count)
                                 {
                                    ii++;

                                    line = lines[ii];

                                    if (line.CTContains("length"))
                                    {
                                       string[] lengthParts = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);

                                       if (lengthParts.Length > 1)
                                       {
                                          int.TryParse(lengthParts[1], out entry.Length);

                                          // Moves past the length line only when a length was
                                          // read; otherwise the main loop looks at that line
                                          // again.
                                          ii++;
                                       }
                                    }
                                 }
                              }
                           }
                           else if (line.CTContains("length"))
                           {
                              // Length comes before title here. A value of -1 parses as -1, and a
                              // missing title leaves ii on the following line for the main loop to
                              // read.
                              string[] lengthParts = line.Split(splitCharEquals, StringSplitOptions.RemoveEmptyEntries);

                              if (lengthParts.Length > 1)
                              {
                                 int.TryParse(lengthParts[1], out entry.Length);

                                 if (ii + 1 < lines.Count)
                                 {
                                    ii++;

                                    line = lines[ii];

                                    if (line.CTContains("title"))
                                    {
                                       string[] titleParts = line.Split(splitCharEquals, 2, StringSplitOptions.RemoveEmptyEntries);

                                       if (titleParts.Length > 1)
                                       {
                                          entry.Title = titleParts[1];

                                          ii++;
                                       }
                                    }
                                    else
                                    {
                                       Debug.Log("titlenot found: " + line);
                                    }
                                 }
                              }
                           }
                           else
                           {
                              // With neither title nor length, ii rests on that line, and the main
                              // loop then examines it by itself.
                              Debug.Log("NOTHING found: " + line);
                           }
                        }

                        if (!string.IsNullOrEmpty(entry.FilePath))
                        {
                           Record record = new Record(entry, LoadTag, ReadFileSize);

                           if (record.Format != AudioFormat.UNKNOWN)
                           {
                              Records.Add(record);

                              if (BaseConstants.DEV_DEBUG)
                                 Debug.Log("Record added: " + record);
                           }
                           else if (Config.DEBUG)
                           {
                              Debug.LogWarning("Record was invalid: " + record);
                           }
                        }
                     }
                     else
                     {
                        Debug.LogWarning(entry + ": No path found for 'file': " + line);
                     }

                     // Steps past the file line when nothing after it was consumed, such as a
                     // final line or one with no value; otherwise ii already rests on a line the
                     // main loop still has to look at.
                     if (ii == fileLine)
                        ii++;
                  }
                  else
                  {
                     // Lines outside an entry, such as NumberOfEntries or Version, are skipped.
                     ii++;
                  }
               }

               onRecordsChange();
            }
            else
            {
               Debug.LogWarning("Url '" + URL + "' does not contain records!");
            }
         }
         else
         {
            Debug.LogWarning("'text' is null!");
         }
      }

      #endregion
   }
}
