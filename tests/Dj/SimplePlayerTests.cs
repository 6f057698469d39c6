/*
 * Tests a SimplePlayer that walks a RecordSet fed by a file provider, with time driven through
 * EngineHost. Each test calls player, which writes fresh files, wires provider, set, player and
 * deck on one GameObject, and records every audio start in the shared starts list. The tests then
 * run simulated time until an expected record plays. They assert on the order of starts, changes
 * and errors, on the Play throttle, on Next and Previous wrapping, and on reselection after a
 * filter change.
 */
using System.Collections.Generic;
using System.IO;
using Crosstales.DJ;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Crosstales.DJ.Util;
using UnityEngine;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

/// <summary>A SimplePlayer over a RecordSet of three short MP3 records (a_one, b_two, c_three).</summary>
public class SimplePlayerTests
{
   /// <summary>
   /// Names of records whose audio started, in order; filled by the handler added in player.
   /// </summary>
   private readonly List<string> starts = new List<string>();

   public SimplePlayerTests()
   {
      // xUnit builds a new instance for each test, so every test starts from a reset EngineHost.
      EngineHost.Reset();
   }

   /// <summary>
   /// broken names one file that gets 3000 zero bytes instead of the valid tone, so decoding it
   /// fails.
   /// </summary>
   private SimplePlayer player(bool playOnStart, string broken = null)
   {
      string dir = TestSupport.NewTempDir();
      List<string> files = new List<string>();
      // Written out of name order, yet the tests expect the order a_one, b_two, c_three.
      foreach (string name in new[] { "c_three.mp3", "a_one.mp3", "b_two.mp3" })
      {
         files.Add(Path.Combine(dir, name));
         if (name == broken)
            File.WriteAllBytes(files[files.Count - 1], new byte[3000]);
         else
            File.Copy(TestSupport.Data("deck_tone.mp3"), files[files.Count - 1]);
      }

      GameObject go = new GameObject("Player");
      // Unity delays a component's activation on an inactive object, so the components activate
      // only after Files, RecordProviders, Set, Turntable and PlayOnStart are all set.
      go.SetActive(false);
      RecordProviderFile provider = go.AddComponent<RecordProviderFile>();
      provider.Files = files;
      RecordSet set = go.AddComponent<RecordSet>();
      set.RecordProviders = new BaseRecordProvider[] { provider };
      SimplePlayer sp = go.AddComponent<SimplePlayer>();
      sp.Set = set;
      sp.Turntable = go.AddComponent<Turntable>();
      sp.PlayOnStart = playOnStart;
      go.SetActive(true);
      sp.OnAudioStart += r => starts.Add(r.Name);
      // One step lets the set load its records, so CurrentRecord is already set when player
      // returns, as FilterChange_Reselects relies on.
      EngineHost.Step();
      return sp;
   }

   /// <summary>
   /// True once the deck plays audio of the named record within one second of simulated time, false
   /// if that time runs out.
   /// </summary>
   private static bool plays(SimplePlayer sp, string name) =>
      EngineHost.RunUntil(() => sp.isAudioPlaying && sp.CurrentRecord.Name == name, 1f);

   [Fact]
   public void PlayOnStart_PlaysTheFirst_EndlessGoesOn_SkipsAFailure_StopEnds()
   {
      // The counter is a running total, so it is read before the test starts and compared to that.
      int played = Context.TotalRecordsPlayed;
      List<string> changes = new List<string>();
      List<string> errors = new List<string>();
      // With b_two broken, the expected flow is a_one, then b_two reported and skipped, then
      // c_three.
      SimplePlayer sp = player(true, "b_two.mp3");
      sp.OnRecordChange += r => changes.Add(r.Name);
      sp.OnErrorInfo += (r, info) => errors.Add(r.Name);

      Assert.True(plays(sp, "a_one.mp3"));
      Assert.True(EngineHost.RunUntil(() => starts.Count == 2, 3f));
      Assert.Equal(new[] { "a_one.mp3", "c_three.mp3" }, starts);
      // The broken b_two raises OnErrorInfo but no record change.
      Assert.Equal(new[] { "a_one.mp3", "c_three.mp3" }, changes);
      Assert.Equal(new[] { "b_two.mp3" }, errors);

      sp.Stop();
      // Two seconds outlasts a record of about one second, so continued play would have started
      // another record by then.
      EngineHost.RunFor(2f);
      Assert.False(sp.isPlayback);
      Assert.Equal(2, starts.Count);
      Assert.Equal(played + 2, Context.TotalRecordsPlayed); //the deck counts, not the player that relays its events
   }

   [Fact]
   public void NextPreviousRandom_AndPlayThrottle()
   {
      SimplePlayer sp = player(false);
      int playbacks = 0;
      sp.Turntable.OnPlaybackStart += r => playbacks++;

      sp.Play();
      // The second call in the same frame falls inside the call throttle, so playbacks stays at 1.
      sp.Play(); //within PLAY_CALL_SPEED: refused
      Assert.True(plays(sp, "a_one.mp3"));
      // Half a second passes before each following call, so that call is not refused like the
      // second Play above.
      EngineHost.RunFor(0.5f);
      Assert.Equal(1, playbacks);

      sp.Next();
      Assert.True(plays(sp, "b_two.mp3"));
      EngineHost.RunFor(0.5f);
      sp.Previous();
      Assert.True(plays(sp, "a_one.mp3"));
      EngineHost.RunFor(0.5f);
      // Previous from the first record wraps round to the last, c_three.
      sp.Previous();
      Assert.True(plays(sp, "c_three.mp3"));
      EngineHost.RunFor(0.5f);

      // A random pick may be any record, so the test checks only for a fifth playback and that the
      // record belongs to the set.
      sp.Next(true);
      Assert.True(EngineHost.RunUntil(() => playbacks == 5 && sp.isAudioPlaying, 1f));
      Assert.Contains(sp.CurrentRecord, sp.Set.Records);
   }

   [Fact]
   public void FilterChange_Reselects()
   {
      SimplePlayer sp = player(false);
      Assert.Equal("a_one.mp3", sp.CurrentRecord.Name);

      // A filter on the path c_three leaves one record, which the player selects as current after
      // a step.
      sp.Filter = new RecordFilter { FilePath = "c_three" };
      EngineHost.Step();

      Assert.Equal("c_three.mp3", sp.CurrentRecord.Name);
      Assert.Single(sp.Records);

      // A change to the existing filter object must also be seen on the next step.
      sp.Filter.FilePath = "b_two"; // changed in place, as in the inspector
      EngineHost.Step();
      Assert.Equal("b_two.mp3", sp.CurrentRecord.Name);
   }
}
