/*
 * Finds audio files of one format under a directory and turns each one into a Record for the
 * provider base class. Awake restores the saved path or a platform music folder, then snapshots
 * path and format. Update compares the live settings with that snapshot, or checks the reload flag
 * raised by file-system events, and calls Load, which validates the path before handing over to
 * the base class. load() then starts either a cmd or find scan, whose output lines feed
 * scanOutputHandler, or a managed scan on a worker thread. Any scan may end by starting the
 * watcher, and OnDestroy saves the path and stops work that is still running.
 */
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Crosstales.DJ.Provider
{
   /// <summary>Record provider for paths.</summary>
   [HelpURL("https://docs.example/DJ/api/record_provider_path.html")]
   public class RecordProviderPath : BaseRecordProviderDB
   {
      #region Variables

      /// <summary>Audio format of the files.</summary>
      [Tooltip("Audio format of the files.")]
      public AudioFormat Format = AudioFormat.MP3;

      /// <summary>Use default music library - this overrides the 'Path'-setting on supported platforms (default: false).</summary>
      [Header("Specific Settings")]
      [Tooltip("Use default music library - this overrides the 'Path'-setting on supported platforms (default: false).")]
      public bool UseMusicLibrary;

      /// <summary>Path containing the records.</summary>
      [Tooltip("Path containing the records.")]
      public string Path;

      /// <summary>Scan the path recursively (incl. sub-directories) (default: true).</summary>
      [Tooltip("Scan the path recursively (incl. sub-directories) (default: true).")]
      public bool Recursive = true;

      /// <summary>Use the slow but save scan method (default: true).</summary>
      [Tooltip("Use the slow but save scan method (default: true).")]
      public bool SlowAndSave = true;

      /// <summary>Add a watchdog to the path to be notified about changes, like new files etc. (default: false).</summary>
      [Tooltip("Add a watchdog to the path to be notified about changes, like new files etc. (default: false).")]
      public bool WatchDog = false;

      /// <summary>
      /// Created by watch() after a scan. Each later call disposes and replaces it, and its events
      /// only raise the reload flag.
      /// </summary>
      private FileSystemWatcher watcher;
      /// <summary>
      /// Holds the cmd or find process only while a shell scan runs. The scan coroutines clear it
      /// after disposal, so load() and OnDestroy only ever check a live process.
      /// </summary>
      private Process scanProcess;
      /// <summary>
      /// Background thread of the managed scan; a new scan aborts the previous one if it is still
      /// alive.
      /// </summary>
      private Thread worker;

      /// <summary>
      /// Snapshot of Format and Path from the last Awake or Load; Update reloads whenever the live
      /// fields differ from it.
      /// </summary>
      private AudioFormat currentAudioFormat;
      private string currentPath = string.Empty;

      /// <summary>
      /// Set by the watcher callbacks, which run off the main thread. Update reads it on the main
      /// thread and passes it on as forceReload, and Load clears it.
      /// </summary>
      private bool reload;

      /// <summary>
      /// Built in Awake from uid, so each provider instance keeps its own saved path; OnDestroy
      /// writes under it, so Awake must have run first.
      /// </summary>
      private string KEY_PATH;

      #endregion


      #region Properties

      /// <summary>Use the default music library of the platform (default: false)?.</summary>
      public bool isUseMusicLibrary
      {
         get => UseMusicLibrary;
         set => UseMusicLibrary = value;
      }

      /// <summary>Current path.</summary>
      public string CurrentPath
      {
         get => Path;
         set => Path = value;
      }

      /// <summary>Gets the file extension based on the AudioFormat.</summary>
      /// <returns>The file extension based on the AudioFormat.</returns>
      public string Extension => determineAudioFormatExtension(Format);

      /// <summary>Scan the path recursively (incl. sub-directories) (default: true).</summary>
      public bool isRecursive
      {
         get => Recursive;
         set => Recursive = value;
      }

      /// <summary>Use the slow but save scan method (default: true).</summary>
      public bool isSlowAndSave
      {
         get => SlowAndSave;
         set => SlowAndSave = value;
      }

      /// <summary>Add a watchdog to the path to be notified about changes, like new files etc. (default: false).</summary>
      public bool isWatchDog
      {
         get => WatchDog;
         set => WatchDog = value;
      }

      #endregion


      #region MonoBehaviour methods

      public void Awake()
      {
         // For example, a uid of 7 gives the key DJ_CFG_7_PATH.
         KEY_PATH = "DJ_CFG_" + uid + "_PATH";

         // A path saved by an earlier session overrides the one set in the inspector.
         if (CTPlayerPrefs.HasKey(KEY_PATH))
         {
            Path = CTPlayerPrefs.GetString(KEY_PATH);
         }

         // && binds tighter than ||, so UseMusicLibrary always replaces Path, while an empty Path
         // is filled in only outside the editor and stays empty in it.
         if (UseMusicLibrary || string.IsNullOrEmpty(Path) && !BaseHelper.isEditorMode)
         {
            if (BaseHelper.isWindowsPlatform)
            {
               // For example, a USERPROFILE of C:\Users\me gives C:\Users\me\Music; nothing checks
               // that the folder exists.
               Path = Environment.GetEnvironmentVariable("USERPROFILE") + "\\Music";
            }
            else if (BaseHelper.isMacOSPlatform || BaseHelper.isLinuxPlatform)
            {
               Path = Environment.GetEnvironmentVariable("HOME") + "/Music";
            }
            else if (BaseHelper.isAndroidPlatform)
            {
               Path = "/storage/sdcard0/Music";
            }
            else
            {
               // Other platforms keep whatever Path already held, which may be empty.
               Debug.LogWarning("No default music library specified for system.");
            }
         }

         // Taking the snapshot here keeps the first Update from treating the restored path as a
         // change.
         currentAudioFormat = Format;
         currentPath = Path;
      }

      public void Update()
      {
         // Scanning needs local file access, so the web platform never reloads on its own.
         if (!BaseHelper.isWebPlatform)
         {
            // Read as (AutoUpdate outside the editor) or (AutoUpdateInEditor inside it).
            if (AutoUpdate && !BaseHelper.isEditorMode || AutoUpdateInEditor && BaseHelper.isEditorMode)
            {
               // A watcher-triggered reload is passed on as forceReload, while a changed path or
               // format loads without forcing; for example, changing Format in the inspector makes
               // currentAudioFormat differ on the next frame.
               if (!currentPath.Equals(Path) || currentAudioFormat != Format || reload)
               {
                  isChanged = true;
                  Load(reload);
               }
            }
         }
      }

      public override void OnDestroy()
      {
         // Path is saved before teardown so the next Awake with the same uid restores it.
         CTPlayerPrefs.SetString(KEY_PATH, Path);
         CTPlayerPrefs.Save();

         base.OnDestroy();

         watcher?.Dispose();

         // Stopping the process and the worker thread keeps either from running on after the
         // component is gone.
         if (scanProcess != null && !scanProcess.HasExited)
         {
            if (Common.Util.BaseConstants.DEV_DEBUG)
               Debug.Log("Kill scan");

            scanProcess.Kill();
         }

         if (worker != null && worker.IsAlive)
         {
            if (Common.Util.BaseConstants.DEV_DEBUG)
               Debug.Log("Kill worker");

            worker.Abort();
         }
      }

      /// <summary>
      /// Runs in the editor when inspector values change. Unlike Awake, it fills in no folder for
      /// an empty Path and logs nothing for unsupported platforms, and it tests
      /// isWindowsBasedPlatform rather than isWindowsPlatform.
      /// </summary>
      public void OnValidate()
      {
         if (UseMusicLibrary)
         {
            if (BaseHelper.isWindowsBasedPlatform)
            {
               Path = Environment.GetEnvironmentVariable("USERPROFILE") + "\\Music";
            }
            else if (BaseHelper.isMacOSPlatform || BaseHelper.isLinuxPlatform)
            {
               Path = Environment.GetEnvironmentVariable("HOME") + "/Music";
            }
            else if (BaseHelper.isAndroidPlatform)
            {
               Path = "/storage/sdcard0/Music";
            }
         }

         // Only a non-empty path is passed through ValidatePath.
         if (!string.IsNullOrEmpty(Path))
         {
            Path = BaseHelper.ValidatePath(Path);
         }
      }

      #endregion


      #region Public methods

      /// <summary>
      /// Entry point for both explicit and Update-triggered loads. It clears the reload flag and
      /// brings the snapshot in line with the validated path before the base class takes over.
      /// </summary>
      public override void Load(bool forceReload = false)
      {
         if (BaseHelper.isWebPlatform)
         {
            Debug.LogWarning("'Load' is not supported for the current platform.");

            return;
         }

         // Cleared before the scan starts, so a file-system event that arrives during the scan
         // raises it again and causes one more reload.
         reload = false;

         currentAudioFormat = Format;
         // Path is written back in its validated form and copied into currentPath, so the next
         // Update sees no difference and does not load again.
         currentPath = Path = BaseHelper.ValidatePath(Path);

         base.Load(forceReload);
      }

      #endregion


      #region Protected methods

      /// <summary>
      /// Picks a scan method for the snapshot path. The shell scans run only with SlowAndSave off
      /// and outside IL2CPP builds, and every other case, Android included, uses the managed scan
      /// on a worker thread.
      /// </summary>
      protected override void load()
      {
         // A load during a running scan kills the shell process and stops this component's
         // coroutines, so the old scan never reaches onRecordsChange. A worker thread that is
         // still running is left for scan() to abort.
         if (loading)
         {
            if (scanProcess != null && !scanProcess.HasExited)
            {
               scanProcess.Kill();
            }

            StopAllCoroutines();
         }

         if (Directory.Exists(currentPath))
         {
            if (BaseHelper.isWindowsPlatform && !SlowAndSave && !BaseHelper.isIL2CPP)
            {
               StartCoroutine(scanWindows());
            }
            else if ((BaseHelper.isMacOSPlatform || BaseHelper.isLinuxPlatform) && !SlowAndSave && !BaseHelper.isIL2CPP)
            {
               StartCoroutine(scanUnix());
            }
            else
            {
               StartCoroutine(scan());
            }
         }
         else
         {
            // A missing directory goes to the error callback and starts no scan, so no records
            // change is announced.
            errorMessage = "Directory does not exists: " + currentPath + System.Environment.NewLine + "Please set 'Path' to a valid directory.";
            Debug.LogError(errorMessage);
            onErrorProvider(errorMessage);
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Runs readPath on a background thread and polls it once per frame, so the main thread keeps
      /// running while the directory tree is walked; the records change is announced on the main
      /// thread after the thread ends.
      /// </summary>
      private IEnumerator scan()
      {
         isReady = false;
         loading = true;

         if (worker != null && worker.IsAlive)
         {
            worker.Abort();
         }

         worker = new Thread(() =>
         {
            readPath();
         });
         worker.Start();

         while (worker.IsAlive)
         {
            yield return null;
         }

         if (WatchDog)
            watch();

         if (Config.DEBUG)
            Debug.Log("Scan completed");

         onRecordsChange();
      }

      /// <summary>
      /// Lists matching files with cmd's dir command inside Path; with an extension of mp3 and
      /// Recursive on, the arguments are /c dir *.mp3 /b /s, and each output line reaches
      /// scanOutputHandler as it arrives.
      /// </summary>
      private IEnumerator scanWindows()
      {
         isReady = false;
         loading = true;

         if (scanProcess != null && !scanProcess.HasExited)
         {
            scanProcess.Kill();

            // One frame passes after the kill before a new process takes the field.
            yield return null;
         }

         using (scanProcess = new Process())
         {
            // /b prints bare names relative to the working directory, and /s makes dir print full
            // paths from every subdirectory instead.
            string arguments = "/c dir *." + Extension + " /b";

            if (Recursive)
            {
               arguments += " /s";
            }

            if (Config.DEBUG)
               Debug.Log("Process arguments: '" + arguments + "'");

            scanProcess.StartInfo.FileName = "cmd.exe";
            scanProcess.StartInfo.WorkingDirectory = Path;
            scanProcess.StartInfo.Arguments = arguments;
            scanProcess.StartInfo.CreateNoWindow = true;
            scanProcess.StartInfo.RedirectStandardOutput = true;
            scanProcess.StartInfo.RedirectStandardError = true;
            scanProcess.StartInfo.StandardOutputEncoding = Encoding.Default;
            scanProcess.StartInfo.UseShellExecute = false;
            // The handler is attached before reading begins, so no output line is missed.
            scanProcess.OutputDataReceived += scanOutputHandler;

            // Stays true only when the process started. Otherwise the wait and the watcher are
            // skipped, but a records change is still announced.
            bool doBreak = true;

            try
            {
               scanProcess.Start();
               scanProcess.BeginOutputReadLine();
               // stderr is drained with no handler attached, so its text is dropped and a nonzero
               // exit code is not reported in this branch.
               scanProcess.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
               doBreak = false;
               errorMessage = "Could not start the scan process!" + System.Environment.NewLine + ex;
               Debug.LogError(errorMessage);
               onErrorProvider(errorMessage);
            }

            if (doBreak)
            {
               // Polling HasExited once per frame keeps the main thread running during the scan.
               while (!scanProcess.HasExited)
               {
                  yield return null;
               }

               // Waits until the last output lines have reached scanOutputHandler.
               scanProcess.WaitForExit();

               if (scanProcess.ExitCode == 0)
               {
                  if (Config.DEBUG)
                     Debug.Log("Scan completed");
               }

               if (WatchDog)
                  watch();
            }
         }

         scanProcess = null;
         // Reached even when the process failed to start, so listeners always get a records
         // change.
         onRecordsChange();
      }

      /// <summary>
      /// Lists matching files with find under currentPath; with an extension of mp3 and Recursive
      /// off, the arguments are "/music" -type f -name "*.mp3" -maxdepth 1, and find prints one
      /// full path per line from its start point.
      /// </summary>
      private IEnumerator scanUnix()
      {
         isReady = false;
         loading = true;

         if (scanProcess != null && !scanProcess.HasExited)
         {
            scanProcess.Kill();

            yield return null;
         }

         using (scanProcess = new Process())
         {
            // Double quotes inside the path are backslash-escaped, so the quoted path reaches find
            // as one argument.
            string arguments = "\"" + currentPath.Replace("\"", "\\\"") + "\" -type f -name \"*." + Extension + "\"";

            if (!Recursive)
            {
               arguments += " -maxdepth 1";
            }

            if (Config.DEBUG)
               Debug.Log("Process arguments: '" + arguments + "'");

            scanProcess.StartInfo.FileName = "find";
            scanProcess.StartInfo.Arguments = arguments;
            scanProcess.StartInfo.CreateNoWindow = true;
            scanProcess.StartInfo.RedirectStandardOutput = true;
            scanProcess.StartInfo.RedirectStandardError = true;
            scanProcess.StartInfo.StandardOutputEncoding = Encoding.Default;
            scanProcess.StartInfo.UseShellExecute = false;
            scanProcess.OutputDataReceived += scanOutputHandler;

            Debug.Log(arguments);
            
            bool doBreak = true;
            // Stays null when the start fails; otherwise it collects all of stderr for the error
            // message below.
            System.Threading.Tasks.Task<string> errorOutput = null;

            try
            {
               scanProcess.Start();
               scanProcess.BeginOutputReadLine();
               // stderr is read while find runs, so a full pipe cannot block it.
               errorOutput = scanProcess.StandardError.ReadToEndAsync();
            }
            catch (Exception ex)
            {
               doBreak = false;
               errorMessage = "Could not start the scan process!" + System.Environment.NewLine + ex;
               Debug.LogError(errorMessage);
               onErrorProvider(errorMessage);
            }

            if (doBreak)
            {
               while (!scanProcess.HasExited)
               {
                  yield return null;
               }

               // The process has exited; this waits until its last output lines have reached
               // scanOutputHandler, before the process is disposed.
               scanProcess.WaitForExit();

               // A nonzero exit code is reported together with the collected stderr text, and any
               // files listed before it stay in Records.
               if (scanProcess.ExitCode == 0)
               {
                  if (Config.DEBUG)
                     Debug.Log("Scan completed");
               }
               else
               {
                  using (StreamReader streamReader = scanProcess.StandardError)
                  {
                     // Result waits until the asynchronous stderr read has finished.
                     errorMessage = "Could not scan the path: " + scanProcess.ExitCode + Environment.NewLine + errorOutput.Result;
                     Debug.LogError(errorMessage);
                     onErrorProvider(errorMessage);
                  }
               }

               if (WatchDog)
                  watch();
            }
         }

         // Cleared after disposal, so later checks in load() and OnDestroy skip the finished
         // process.
         scanProcess = null;
         onRecordsChange();
      }

      /// <summary>
      /// Replaces any earlier watcher with one on Path for files that match the extension. It
      /// watches subdirectories even when Recursive is off, so a change there also triggers a
      /// reload.
      /// </summary>
      private void watch()
      {
         watcher?.Dispose();
         watcher = new FileSystemWatcher();
         watcher.Path = Path;
         watcher.IncludeSubdirectories = true;
         watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
         watcher.Filter = "*." + Extension;

         // Add event handlers.
         watcher.Deleted += onDeleted;
         watcher.Created += onCreated;
         watcher.Renamed += onRenamed;
         watcher.Changed += onChanged;

         // Events are enabled only after every handler is attached.
         watcher.EnableRaisingEvents = true;
      }

      /// <summary>
      /// Like the three handlers below, this runs on a thread-pool thread and only sets the flag,
      /// leaving the reload to Update on the main thread.
      /// </summary>
      private void onDeleted(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system delete: " + source + " - " + e);

         reload = true;
      }

      private void onCreated(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system create: " + source + " - " + e);

         reload = true;
      }

      private void onRenamed(object source, RenamedEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system rename: " + source + " - " + e);

         reload = true;
      }

      private void onChanged(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system change: " + source + " - " + e);

         reload = true;
      }

      /// <summary>
      /// Runs on the process reader thread. A bare file name is taken in the scan's working
      /// directory. Lines that are empty or do not name an existing file, such as cmd status text,
      /// are dropped.
      /// </summary>
      private void scanOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
      {
         if (!String.IsNullOrEmpty(outLine.Data))
         {
            // Path.Combine returns the second part unchanged when it is already absolute, so full
            // paths from dir /s or find pass through; find's scan sets no working directory, and
            // the empty first part also leaves the line as it is. For example, working directory
            // C:\Music and line a.mp3 give C:\Music\a.mp3.
            string line = System.IO.Path.Combine(((Process)sendingProcess).StartInfo.WorkingDirectory, outLine.Data.Trim());

            if (File.Exists(line))
            {
               Records.Add(new Record(line, LoadTag, ReadFileSize));
            }
         }
      }

      /// <summary>
      /// Runs on the worker thread; BaseHelper.GetFiles supplies the file list and fillRecords
      /// builds the records. It reads Path rather than the currentPath snapshot, which Load has
      /// made equal.
      /// </summary>
      private void readPath()
      {
         if (Directory.Exists(Path))
         {
            string[] files = BaseHelper.GetFiles(Path, Recursive, Extension);

            fillRecords(files);
         }
         else
         {
            // Only a warning is logged, and scan() still announces a records change afterwards.
            Debug.LogWarning("Couldn't find the path: '" + Path + "'" + System.Environment.NewLine + "Did you set it correct in the 'Path' variable?");
         }
      }

      #endregion
   }
}
