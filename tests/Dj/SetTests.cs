/*
 * Builds record sets from file and clip providers added as scene components and checks merging,
 * readiness, change events, filtering, counts, sizes, playtimes, sorted and random stepping, and
 * SimplePlayer's queries. The files helper writes zero-filled files whose sizes set their
 * durations, and tagged builds a three-record set whose genre and year are filled in by hand. Each
 * test has a reset engine and its own temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales.DJ;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using UnityEngine;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

/// <summary>Record sets (RecordSet, DJSet, BaseSet) and SimplePlayer's record queries, built as a scene.</summary>
public class SetTests
{
   private readonly string dir;

   public SetTests()
   {
      EngineHost.Reset();
      dir = TestSupport.NewTempDir();
   }

   /// <summary>A file provider over new files of the given sizes (in bytes).</summary>
   private RecordProviderFile files(bool autoUpdate, params (string name, int size)[] list)
   {
      // Writes zero bytes of the given size; with ReadFileSize on, the provider reads that size
      // and derives the duration from it.
      foreach ((string name, int size) in list)
         File.WriteAllBytes(Path.Combine(dir, name), new byte[size]);

      return TestSupport.Add<RecordProviderFile>(p =>
      {
         p.AutoUpdate = autoUpdate;
         p.ReadFileSize = true;
         p.Files = list.Select(f => Path.Combine(dir, f.name)).ToList();
      });
   }

   /// <summary>
   /// Each clip has 8000 samples at 8000 Hz, so it lasts one second and has no file size.
   /// </summary>
   private static RecordProviderClip clips(params string[] names) =>
      TestSupport.Add<RecordProviderClip>(p => p.Clips = names.Select(n => AudioClip.Create(n, 8000, 1, 8000, false)).ToList());

   private static RecordSet set(params BaseRecordProvider[] providers) => TestSupport.Add<RecordSet>(s => s.RecordProviders = providers);

   private static string[] names(IEnumerable<Record> records) => records.Select(r => r.Name).ToArray();

   /// <summary>Three files: album-year-artist-title names; MP3/OGG last size/16384 s, WAV size/180224 s.</summary>
   private RecordSet tagged()
   {
      // Durations: 32768 / 16384 = 2 s, 16384 / 16384 = 1 s, 360448 / 180224 = 2 s, so 5 s and
      // 409600 bytes in total.
      RecordProviderFile p = files(true, ("best_of-1999-some_band-my_song.mp3", 32768), ("live-2000-band_two-rock_song.ogg", 16384), ("x-2001-some_band-slow.wav", 360448));
      RecordSet s = set(p);
      EngineHost.Step();
      // Genre and year come from tags only; set them as tags would.
      p.Records[0].Genre = "Hard Rock";
      p.Records[0].Year = 1999;
      p.Records[1].Genre = "Pop";
      p.Records[1].Year = 2000;
      p.Records[2].Year = 2001;
      return s;
   }

   [Fact]
   public void RecordSet_MergesProvidersByName_ReadyWhenAllAre()
   {
      RecordProviderFile p1 = files(true, ("c.mp3", 100), ("a.mp3", 100));
      RecordProviderClip p2 = clips("b");
      // With AutoUpdate off the clip provider does not load on Step, so the set stays not ready
      // until p2.Load is called.
      p2.AutoUpdate = false;
      RecordSet s = set(p1, null, p2); // an empty slot is skipped
      int changes = 0;
      s.OnRecordsChange += () => changes++;

      EngineHost.Step();
      Assert.Equal(1, changes);
      Assert.False(s.isReady);
      Assert.Equal(new[] { "a.mp3", "c.mp3" }, names(s.Records));

      // Loading the second provider raises a second change; the merged list is sorted by name
      // across providers.
      p2.Load();
      Assert.Equal(2, changes);
      Assert.True(s.isReady);
      Assert.Equal(new[] { "a.mp3", "b", "c.mp3" }, names(s.Records));
      // The clip adds no size but adds one second of playtime: 1 + 200 / 16384 s.
      Assert.Equal(200, s.TotalSize);
      Assert.Equal(1.0 + 200 / 16384.0, s.TotalPlaytime, 4);
   }

   [Fact]
   public void DJSet_MergesSets_AndPassesChangesOn()
   {
      RecordProviderFile p1 = files(true, ("d.mp3", 10), ("b.mp3", 10));
      RecordSet s1 = set(p1);
      RecordSet s2 = set(clips("c", "a"));
      DJSet dj = TestSupport.Add<DJSet>(d => d.Sets = new BaseSet[] { s1, null, s2 });
      int changes = 0;
      dj.OnRecordsChange += () => changes++;

      EngineHost.Step();
      Assert.True(dj.isReady);
      Assert.Equal(new[] { "a", "b.mp3", "c", "d.mp3" }, names(dj.Records));
      // RecordByIndex with -1 gives the first record of the sorted merged list.
      Assert.Equal("a", dj.RecordByIndex(false, -1).Name);

      File.WriteAllBytes(Path.Combine(dir, "e.mp3"), new byte[10]);
      p1.Files.Add(Path.Combine(dir, "e.mp3"));
      changes = 0;
      // One new file in one provider reaches the DJ set as exactly one change event.
      EngineHost.Step(); // the provider sees its list grow and reloads
      Assert.Equal(1, changes);
      Assert.Equal(new[] { "a", "b.mp3", "c", "d.mp3", "e.mp3" }, names(dj.Records));
      // With true, the mp3 records come in descending name order, e.mp3 then d.mp3.
      Assert.Equal(new[] { "e.mp3", "d.mp3" }, names(dj.RecordsByName(true, new RecordFilter { Format = "mp" }).Take(2)));
   }

   [Fact]
   public void Filter_MatchesFieldsIgnoringCase_WithCountsPlaytimeAndSize()
   {
      RecordSet s = tagged();

      Assert.Equal(3, s.CountRecords());
      Assert.Equal(5.0, s.PlaytimeRecords(), 4);
      Assert.Equal(409600, s.SizeRecords());

      RecordFilter artist = new RecordFilter { Artist = "SOME band" };
      Assert.Equal(2, s.CountRecords(artist));
      // Both some_band records last 2 s, 4 s in all, and their sizes add to 32768 + 360448 =
      // 393216.
      Assert.Equal(4.0, s.PlaytimeRecords(artist), 4);
      Assert.Equal(393216, s.SizeRecords(artist));

      Assert.Equal(new[] { "live-2000-band_two-rock_song.ogg" }, names(s.GetRecords(false, new RecordFilter { Format = "og" })));
      // Genres rock matches Hard Rock but not Pop; the WAV record has no genre.
      Assert.Equal(new[] { "best_of-1999-some_band-my_song.mp3" }, names(s.GetRecords(false, new RecordFilter { Genres = "rock" })));
      Assert.Equal(new[] { "live-2000-band_two-rock_song.ogg" }, names(s.GetRecords(false, new RecordFilter { Title = "rock" })));
      // Best Of and Live contain e, the x album does not, and every name contains an underscore,
      // so two records match.
      Assert.Equal(2, s.CountRecords(new RecordFilter { Album = "E", Name = "_" }));
      Assert.Equal(3, s.CountRecords(new RecordFilter { FilePath = dir }));
      Assert.Equal(2, s.CountRecords(new RecordFilter { YearMin = 2000 }));
      Assert.Equal(1, s.CountRecords(new RecordFilter { YearMin = 2000, YearMax = 2000 }));
      // Only the 2001 WAV by some_band passes both the artist and the year test.
      Assert.Equal(1, s.CountRecords(new RecordFilter { Artist = "some", YearMin = 2001 }));

      // A filter changed in place filters anew.
      artist.Artist = "two";
      Assert.Equal(1, s.CountRecords(artist));

      RecordFilter none = new RecordFilter { Name = "nothing" };
      Assert.Equal(0, s.CountRecords(none));
      Assert.Equal(0.0, s.PlaytimeRecords(none));
      Assert.Null(s.Next(false, none));
      Assert.Null(s.Previous(true, none));
      Assert.Null(s.RecordByIndex(false, -1, none));
   }

   [Fact]
   public void NextAndPrevious_StepAndWrap_SortedAndRandom()
   {
      // The clips are given unsorted; the set sorts them a to h.
      RecordSet s = set(clips("e", "c", "a", "g", "b", "f", "d", "h"));
      EngineHost.Step();
      string[] sorted = { "a", "b", "c", "d", "e", "f", "g", "h" };

      Assert.Equal("a", s.RecordByIndex(false, -1).Name);
      Assert.Equal("b", s.Next().Name);
      Assert.Equal("a", s.Previous().Name);
      // Stepping back from the first record wraps to the last, and forward from the last wraps to
      // the first.
      Assert.Equal("h", s.Previous().Name);
      Assert.Equal("a", s.Next().Name);
      Assert.Equal("f", s.RecordByIndex(false, 5).Name);
      // Index 8 lies past the end of the eight records and still gives f.
      Assert.Equal("f", s.RecordByIndex(false, 8).Name);

      // Through a filtered list: the position wraps within it.
      RecordFilter f = new RecordFilter { Name = "b" };
      // The filtered list has only b, so next and previous both wrap onto it.
      Assert.Equal("b", s.Next(false, f).Name);
      Assert.Equal("b", s.Previous(false, f).Name);

      string[] random = names(s.GetRecords(true));
      Assert.Equal(sorted, random.OrderBy(n => n).ToArray());
      // The random order stays the same between calls until it is reshuffled.
      Assert.Equal(random, names(s.GetRecords(true)));
      s.RecordByIndex(true, 0);
      List<string> walked = new List<string>();
      for (int ii = 0; ii < 8; ii++)
         walked.Add(s.Next(true).Name);
      // Starting at random index 0, eight Next calls visit the other seven and wrap to the first.
      Assert.Equal(random.Skip(1).Append(random[0]), walked);
      Assert.Equal(random[7], s.Previous(true).Name);

      // RandomizeRecords shuffles the sorted list again; the sorted order stays.
      bool reshuffled = false;
      // Up to five shuffles are tried because one shuffle can give the same order by chance.
      for (int ii = 0; ii < 5 && !reshuffled; ii++)
      {
         s.RandomizeRecords();
         string[] again = names(s.GetRecords(true));
         Assert.Equal(sorted, again.OrderBy(n => n).ToArray());
         reshuffled = !again.SequenceEqual(random);
      }
      Assert.True(reshuffled);
      Assert.Equal(sorted, names(s.Records));
   }

   [Fact]
   public void SimplePlayer_QueriesWithGlobalAndExplicitFilter()
   {
      RecordSet s = tagged();
      Turntable deck = TestSupport.Add<Turntable>(t => { });
      SimplePlayer player = TestSupport.Add<SimplePlayer>(p =>
      {
         p.Set = s;
         p.Turntable = deck;
         p.Filter = new RecordFilter { Artist = "some" };
      });
      EngineHost.Step();

      // A records change puts the first record that passes the global filter on the deck.
      deck.Record = null;
      s.RecordProviders[0].Load();
      Assert.Equal("best_of-1999-some_band-my_song.mp3", player.CurrentRecord.Name);

      // Only the two some_band records pass the global filter; their playtime is 4 s and their
      // size 393216 bytes.
      Assert.Equal(new[] { "best_of-1999-some_band-my_song.mp3", "x-2001-some_band-slow.wav" }, names(player.GetRecords()));
      Assert.Equal(2, player.GetRecords(true).Count);
      Assert.Equal(2, player.CountRecords());
      Assert.Equal(4.0, player.PlaytimeRecords(), 4);
      Assert.Equal(393216, player.SizeRecords());
      Assert.Equal(2, player.Records.Count);

      RecordFilter ogg = new RecordFilter { Format = "OGG" };
      // An explicit filter that filters replaces the global one, so the OGG record by band two is
      // found.
      Assert.Equal(new[] { "live-2000-band_two-rock_song.ogg" }, names(player.GetRecords(false, ogg)));
      Assert.Equal(1, player.CountRecords(ogg));
      Assert.Equal(1.0, player.PlaytimeRecords(ogg), 4);
      Assert.Equal(16384, player.SizeRecords(ogg));
      // An explicit filter that filters nothing leaves the global one in force.
      Assert.Equal(2, player.CountRecords(new RecordFilter()));

      // With no global filter all three records count again.
      player.Filter = null;
      Assert.Equal(3, player.CountRecords());
      Assert.Equal(409600, player.SizeRecords());
   }
}
