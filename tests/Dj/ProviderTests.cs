/*
 * Adds record providers as scene components through add, which counts OnRecordsChange events and
 * collects OnErrorProvider messages in fields shared by all providers of a test. The tests check
 * loading from file lists, audio clips, folders (scanned in a thread, with find, and watched for
 * changes) and M3U or PLS playlists read from disk or over HTTP, plus saving, loading and deleting
 * the provider database. The constructor gives each test a reset engine, a new persistent data
 * path and a new temp folder. The watcher count reads /proc/self/fd and so works only on Linux.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Provider;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Record providers (file, clip, path, playlist) and the provider DB, built as a scene.</summary>
public class ProviderTests
{
   private readonly string dir;
   /// <summary>
   /// Error messages from every provider added in the current test, in arrival order.
   /// </summary>
   private readonly List<string> errors = new List<string>();
   /// <summary>
   /// Total records-change events from every provider added in the current test; a test may reset
   /// it to zero.
   /// </summary>
   private int changes;

   public ProviderTests()
   {
      EngineHost.Reset();
      TestSupport.UseNewPersistentDataPath();
      dir = TestSupport.NewTempDir();
   }

   /// <summary>Adds a provider as a scene does and counts its events.</summary>
   private T add<T>(Action<T> setup) where T : BaseRecordProvider => TestSupport.Add<T>(comp =>
   {
      setup(comp);
      comp.OnRecordsChange += () => changes++;
      comp.OnErrorProvider += info => errors.Add(info);
   });

   /// <summary>
   /// Copies a test data file to rel below the temp folder, creating folders such as sub/ on the
   /// way, and returns its full path.
   /// </summary>
   private string file(string rel, string data = "rec_plain.mp3")
   {
      string path = Path.Combine(dir, rel);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.Copy(TestSupport.Data(data), path);
      return path;
   }

   /// <summary>
   /// The names are sorted so the asserts do not depend on the order a scan finds files in.
   /// </summary>
   private static string[] names(BaseRecordProvider p) => p.Records.Select(r => r.Name).OrderBy(n => n).ToArray();

   /// <summary>Open file watchers: each holds an inotify instance (Linux).</summary>
   private static int watchers() => new DirectoryInfo("/proc/self/fd").EnumerateFileSystemInfos()
      .Count(f => { try { return f.LinkTarget == "anon_inode:inotify"; } catch (IOException) { return false; } });

   [Fact]
   public void FileAndClipProvidersLoadOnStartAndReloadOnCountChange()
   {
      // The empty path and the null clip are skipped: two file records and one clip record load,
      // and each provider raises one change.
      var files = add<RecordProviderFile>(p => p.Files = new List<string> { file("a-b.mp3"), "", file("c.ogg", "rec_tagged.ogg") });
      var clips = add<RecordProviderClip>(p => p.Clips = new List<AudioClip> { AudioClip.Create("one", 8000, 1, 8000, false), null });
      EngineHost.Step();
      Assert.Equal(new[] { "a-b.mp3", "c.ogg" }, names(files));
      Assert.Equal(new[] { "one" }, names(clips));
      Assert.Equal(2, changes);

      // Adding to the lists changes their counts, so the next Step reloads both providers and
      // raises one more change each, four in all.
      files.Files.Add(file("d.mp3"));
      clips.Clips.Add(AudioClip.Create("two", 8000, 1, 8000, false));
      EngineHost.Step();
      Assert.Equal(3, files.Records.Count);
      Assert.Equal(new[] { "one", "two" }, names(clips));
      Assert.Equal(4, changes);
   }

   [Fact]
   public void PathProviderScansWithThreadAndWatchesTheFolder()
   {
      file("a.mp3"); file("sub/b.mp3"); file("c.ogg", "rec_tagged.ogg");
      File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");
      int before = watchers();

      // With the default format only the two .mp3 files are listed, sub/b.mp3 included because the
      // scan is recursive; c.ogg and notes.txt are left out.
      var deep = add<RecordProviderPath>(p => { p.Path = dir; p.WatchDog = true; });
      // Format NONE lists every file ("*"); records of unknown format are dropped.
      var flat = add<RecordProviderPath>(p => { p.uid = "flat"; p.Path = dir; p.Recursive = false; p.Format = AudioFormat.NONE; });
      // A folder that does not exist gives one error message and the provider never becomes ready.
      var missing = add<RecordProviderPath>(p => { p.uid = "missing"; p.Path = Path.Combine(dir, "gone"); });
      Assert.True(TestSupport.Until(() => deep.isReady && flat.isReady));
      Assert.Equal(new[] { "a.mp3", "b.mp3" }, names(deep));
      Assert.Equal(new[] { "a.mp3", "c.ogg" }, names(flat));
      Assert.Contains(errors, e => e.StartsWith("Directory does not exists: " + Path.Combine(dir, "gone")));
      Assert.False(missing.isReady);

      // The new file is picked up by the folder watch without any call from the test.
      file("new.mp3");
      Assert.True(TestSupport.Until(() => deep.isReady && deep.Records.Count == 3));
      Assert.Equal(new[] { "a.mp3", "b.mp3", "new.mp3" }, names(deep));
      // the reload's watcher replaces the first one; none is left once the provider is gone
      Assert.True(TestSupport.Until(() => watchers() == before + 1));
      // Destroying the provider must close its watcher, bringing the count back to the baseline.
      Object.Destroy(deep.gameObject);
      Assert.True(TestSupport.Until(() => watchers() == before));
   }

   [Fact]
   public void PathProviderScansWithFindOnUnix()
   {
      // The find-based scan is tested only on Linux and macOS; on other systems the test passes
      // without checks.
      if (!BaseHelper.isLinuxPlatform && !BaseHelper.isMacOSPlatform)
         return;

      file("a.mp3"); file("sub/b.mp3"); file("c.ogg", "rec_tagged.ogg");
      var deep = add<RecordProviderPath>(p => { p.Path = dir; p.SlowAndSave = false; });
      var flat = add<RecordProviderPath>(p => { p.uid = "flat"; p.Path = dir; p.SlowAndSave = false; p.Recursive = false; });
      Assert.True(TestSupport.Until(() => deep.isReady && flat.isReady && deep.Records.Count == 2));
      Assert.Equal(new[] { "a.mp3", "b.mp3" }, names(deep));
      // The flat scan sees a.mp3 but not sub/b.mp3; c.ogg is dropped by the default format.
      Assert.Equal(new[] { "a.mp3" }, names(flat));
      Assert.Empty(errors);
   }

   [Fact]
   public void PathProviderKeepsPathAndRecordsAcrossRuns()
   {
      string home = Environment.GetEnvironmentVariable("HOME");
      RecordProviderPath first;
      try
      {
         // HOME points at the temp folder so that an empty Path resolves to its Music folder, as
         // the later assert shows; the finally block restores HOME even if the wait fails.
         Environment.SetEnvironmentVariable("HOME", dir);
         file("Music/a-b.mp3");
         first = add<RecordProviderPath>(p => p.Path = "");
         Assert.True(TestSupport.Until(() => first.isReady));
      }
      finally
      {
         Environment.SetEnvironmentVariable("HOME", home);
      }
      Assert.Equal(BaseHelper.ValidatePath(dir + "/Music"), first.Path);
      Assert.Equal(new[] { "a-b.mp3" }, names(first));
      // The database file exists after the destroy has run in a Step.
      Object.Destroy(first.gameObject);
      EngineHost.Step();
      Assert.True(File.Exists(first.DBFilePath));

      // Next run: the path comes from PlayerPrefs, the records from the DB, though the file is gone.
      File.Delete(Path.Combine(dir, "Music/a-b.mp3"));
      EngineHost.Reset();
      var second = add<RecordProviderPath>(p => p.Path = "");
      EngineHost.RunFor(0.3f);
      Assert.Equal(first.Path, second.Path);
      Assert.Equal(new[] { "a-b.mp3" }, names(second));
      // The artist A comes from the saved record of a-b.mp3, since the file itself was deleted
      // before this run.
      Assert.Equal("A", second.Records[0].Artist);

      string db = Path.Combine(dir, "copy.djdb");
      second.SaveDB(db);
      changes = 0;
      // DeleteDB removes the file at once and empties the records with exactly one change event.
      second.DeleteDB();
      Assert.False(second.hasDBFile);
      Assert.True(TestSupport.Until(() => changes == 1));
      Assert.Empty(second.Records);

      second.LoadDB(db);
      Assert.Equal(new[] { "a-b.mp3" }, names(second));
   }

   [Fact]
   public void PlaylistProviderReadsM3UAndPLSFromFileAndHttp()
   {
      using var server = new TestSupport.FileServer(dir);
      string local = file("a-b.mp3");
      file("rec_plain.mp3");
      string remote = server.Url + "rec_plain.mp3?name=rec_plain.mp3"; // a stream address with a query value
      // The M3U text mixes LF and CRLF endings and holds a blank line and a bare notes.txt entry;
      // only the two songs become records.
      File.WriteAllText(Path.Combine(dir, "list.m3u"), $"#EXTM3U\n#EXTINF:61,First Song\n{local}\n\n#EXTINF:5,Second\r\n{remote}\r\nnotes.txt\n");
      File.WriteAllText(Path.Combine(dir, "list.pls"), $"[playlist]\nFile1={local}\nTitle1=First Song\nLength1=61\nFile2={remote}\nLength2=5\nTitle2=Second\nFile3=notes.txt\nNumberOfEntries=3\n");

      foreach (string url in new[] { "file://" + dir + "/list.m3u", server.Url + "list.m3u", "file://" + dir + "/list.pls", server.Url + "list.pls" })
      {
         var p = add<RecordProviderPlaylist>(x => { x.URL = url; x.UseDatabase = false; x.ReadFileSize = true; });
         Assert.True(TestSupport.Until(() => p.isReady), url);
         // Titles and durations come from the playlist entries and sizes from the files, read
         // locally or over HTTP, with the same result for all four URLs.
         Assert.Equal(new[] { ("First Song", 61f, 1152L), ("Second", 5f, 1152L) }, p.Records.Select(r => (r.Title, r.Duration, r.FileSize)));
         Assert.Equal(remote, p.Records[1].FilePath);
      }

      // One missing M3U file and one missing PLS URL; each must give exactly one error with the
      // shared prefix.
      foreach (string url in new[] { "file://" + dir + "/none.m3u", server.Url + "none.pls" })
         add<RecordProviderPlaylist>(x => { x.URL = url; x.UseDatabase = false; });
      Assert.True(TestSupport.Until(() => errors.Count == 2));
      Assert.All(errors, e => Assert.StartsWith("Could not load playlist file: '", e));
   }
}
