/*
 * Tests a single Turntable deck that plays records from local files, an HTTP server and in-memory
 * clips. The deck helper subscribes to every deck event and writes a readable entry into the
 * shared log, so tests can compare the exact event sequence. On audio start it also hooks the
 * clip's sample reader, so pulled collects every sample the source reads. decode runs NLayer
 * separately over the same MP3 to give the samples the deck should produce.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Crosstales.DJ;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using NLayer;
using UnityEngine;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

/// <summary>One deck: local, http and clip records, codecs, seeking, pause, loop and errors.</summary>
public class TurntableTests
{
   /// <summary>
   /// One entry per deck event, in the order raised; audio end carries Position at that moment, so
   /// "audio end 1" means the record ended at its end.
   /// </summary>
   private readonly List<string> log = new List<string>();
   /// <summary>
   /// Replaced with a new capture list on each audio start, so it holds only the samples of the
   /// latest start.
   /// </summary>
   private List<float> pulled;
   private int timeUpdates;

   public TurntableTests()
   {
      EngineHost.Reset();
   }

   private Turntable deck(Record record)
   {
      Turntable t = TestSupport.Add<Turntable>(d => d.Record = record);
      t.OnPlaybackStart += r => log.Add("playback start");
      t.OnBufferingStart += r => log.Add("buffering start");
      t.OnBufferingEnd += r => log.Add("buffering end");
      t.OnAudioStart += r => { log.Add("audio start"); pulled = capture(t.Source.clip); };
      t.OnAudioPlayTimeUpdate += (r, time) => timeUpdates++;
      t.OnAudioEnd += r => log.Add("audio end " + t.Position);
      t.OnPlaybackEnd += r => log.Add("playback end");
      t.OnErrorInfo += (r, info) => log.Add("error " + info);
      return t;
   }

   /// <summary>Records every sample that the source pulls through the streaming clip.</summary>
   private static List<float> capture(AudioClip clip)
   {
      List<float> list = new List<float>();
      // Reads the clip's non-public reader callback by reflection; if there is none, the list
      // stays empty and the clip is left as it is.
      FieldInfo field = typeof(AudioClip).GetField("reader", BindingFlags.NonPublic | BindingFlags.Instance);
      AudioClip.PCMReaderCallback inner = (AudioClip.PCMReaderCallback)field.GetValue(clip);
      // The wrapper calls the original reader first so the buffer is filled, then appends the
      // filled buffer.
      if (inner != null)
         field.SetValue(clip, (AudioClip.PCMReaderCallback)(data => { inner(data); list.AddRange(data); }));
      return list;
   }

   private static float[] decode(string file)
   {
      using (MpegFile mpeg = new MpegFile(file))
      {
         // Length is divided by 4, the byte size of a float, to size the buffer; Take(read) trims
         // it to what was actually decoded.
         float[] all = new float[mpeg.Length / 4];
         int read = mpeg.ReadSamples(all, 0, all.Length);
         return all.Take(read).ToArray();
      }
   }

   [Fact]
   public void LocalMp3_PlaysToItsEnd_EventsInOrder_PullsTheFilesSamples()
   {
      string file = TestSupport.Data("deck_tone.mp3");
      Turntable t = deck(new Record(file));
      int played = Context.TotalRecordsPlayed;
      float playTime = Context.TotalPlayTime;

      // For a streamed file the expected order is playback start, buffering start and end, audio
      // start, audio end at Position 1, then playback end.
      t.Play();
      Assert.True(EngineHost.RunUntil(() => !t.isPlayback, 3f));

      Assert.Equal(new[] { "playback start", "buffering start", "buffering end", "audio start", "audio end 1", "playback end" }, log);
      Assert.Equal(AudioCodec.MP3_NLayer, t.Codec);
      // The source must receive exactly the samples NLayer decodes from the file, with none
      // dropped or repeated.
      Assert.Equal(decode(file), pulled);
      Assert.Equal(32000, t.SampleRate);
      Assert.Equal(1f, t.Position);
      Assert.Equal(1f, t.BufferProgress);
      Assert.InRange(timeUpdates, 45, 60);
      Assert.Equal(played + 1, Context.TotalRecordsPlayed);
      // Total play time grows by about the record's length of roughly one second.
      Assert.InRange(Context.TotalPlayTime - playTime, 0.9f, 1.2f);
   }

   [Fact]
   public void Seek_Pause_Loop_Stop()
   {
      string file = TestSupport.Data("deck_tone.mp3");
      float[] expected = decode(file);
      Turntable t = deck(new Record(file));
      // With looping on, playing past the end below restarts the record instead of ending it.
      t.isLoop = true;
      t.Play();
      Assert.True(EngineHost.RunUntil(() => t.isAudioPlaying, 1f));

      // seeking lands inside an MPEG frame: the decoder must skip up to the exact sample
      t.Elapsed = 0.5f;
      // 0.5 s × 32000 Hz = 16000 samples.
      Assert.Equal(16000, t.SamplePosition);
      pulled.Clear();
      // One step pulls 640 samples, 20 ms at 32 kHz, and they must equal the decoded samples from
      // 16000 on.
      EngineHost.Step();
      Assert.Equal(expected.Skip(16000).Take(640), pulled);

      t.Pause();
      float paused = t.Position;
      EngineHost.RunFor(0.2f);
      Assert.True(t.isPaused);
      // Position must not move during the 0.2 s of pause.
      Assert.Equal(paused, t.Position);

      t.UnPause();
      // Resumed at about 0.5 s, the next 0.8 s runs past the 1 s end; with looping, Position wraps
      // below the paused value and no audio end is logged.
      EngineHost.RunFor(0.8f);
      Assert.True(t.isAudioPlaying);
      Assert.True(t.Position < paused);
      Assert.DoesNotContain(log, e => e.StartsWith("audio end"));

      // Stop logs the Position at the moment it is called, here the 0.25 just set.
      t.Position = 0.25f;
      t.Stop();
      Assert.Equal(new[] { "audio end 0.25", "playback end" }, log.Skip(log.Count - 2));
      Assert.False(t.isPlayback);
   }

   [Fact]
   public void HttpMp3_BuffersCapturesAndCaches()
   {
      // Serves the test data folder over HTTP, so the record loads from a URL.
      TestSupport.FileServer server = new TestSupport.FileServer(Path.GetDirectoryName(TestSupport.Data("deck_tone.mp3")));
      Turntable t = deck(new Record(server.Url + "deck_tone.mp3"));
      List<float> progress = new List<float>();
      try
      {
         // With capturing on, the deck keeps the downloaded bytes in DataStream, which is compared
         // with the file below.
         t.isCaptureDataStream = true;
         t.OnBufferingProgressUpdate += (r, p) => progress.Add(p);
         // With 1024-byte chunks the test expects six progress updates, the last of them 1.
         t.CurrentChunkSize = 1024;
         t.Play();
         Assert.True(EngineHost.RunUntil(() => t.isAudioPlaying, 3f));
      }
      finally
      {
         // The server is gone before the second play, so that play can only succeed from the
         // deck's cache.
         server.Dispose();
      }

      // copy rewinds DataStream first, so the comparison covers the whole download wherever the
      // stream's position was.
      Assert.Equal(File.ReadAllBytes(TestSupport.Data("deck_tone.mp3")), ((MemoryStream)copy(t.DataStream)).ToArray());
      Assert.Equal(6, progress.Count);
      Assert.Equal(1f, progress.Last());

      // the second play of the same record reads from the cache (the server is gone)
      t.Play();
      Assert.True(EngineHost.RunUntil(() => !t.isPlayback, 3f));
      // Second to last, because playback end follows audio end.
      Assert.Equal("audio end 1", log[log.Count - 2]);
      Assert.DoesNotContain(log, e => e.StartsWith("error"));
   }

   private static Stream copy(Stream s)
   {
      MemoryStream m = new MemoryStream();
      // Rewinding needs a seekable stream; the copy ends positioned at its end, which ToArray
      // ignores.
      s.Position = 0;
      s.CopyTo(m);
      return m;
   }

   [Fact]
   public void ClipOggWavAndEngineMp3_PlayWithTheirCodecs()
   {
      // 8000 samples at 8000 Hz make a 1 s clip; a clip record starts at once and raises no
      // buffering events.
      AudioClip clip = AudioClip.Create("tone", 8000, 1, 8000, false);
      Turntable t = deck(new Record(clip));
      t.Play();
      Assert.True(t.isAudioPlaying);
      Assert.True(EngineHost.RunUntil(() => !t.isPlayback, 2f));
      Assert.Equal(new[] { "playback start", "audio start", "audio end 1", "playback end" }, log);
      Assert.Equal(AudioCodec.UNITY, t.Codec);

      // Each case gives a file, whether to force the internal decoders, the expected codec and the
      // expected sample count; the MP3 runs with forcing off and is expected to use the UNITY
      // codec.
      foreach ((string file, bool force, AudioCodec codec, int samples) in new[] { ("deck_tone.ogg", true, AudioCodec.OGG_NVorbis, 16000), ("deck_tone.wav", true, AudioCodec.UNITY, 4000), ("deck_tone.mp3", false, AudioCodec.UNITY, 33408) })
      {
         log.Clear();
         // The same deck is reused, and each new Record is assigned before Play.
         t.Record = new Record(TestSupport.Data(file));
         t.isForceInternalCodecs = force;
         t.Play();
         Assert.True(EngineHost.RunUntil(() => !t.isPlayback, 3f), file);
         Assert.Equal(codec, t.Codec);
         Assert.Equal(samples, t.Samples);
         Assert.Equal("audio end 1", log[log.Count - 2]);
      }
   }

   [Fact]
   public void Failures_EndThePlaybackAndReportAnError()
   {
      string dir = TestSupport.NewTempDir();
      // 3000 zero bytes under OGG and WAV names, so the files cannot be decoded or loaded.
      File.WriteAllBytes(Path.Combine(dir, "bad.ogg"), new byte[3000]);
      File.WriteAllBytes(Path.Combine(dir, "bad.wav"), new byte[3000]);

      using (TestSupport.FileServer server = new TestSupport.FileServer(dir))
      {
         // Each case pairs a record with the expected error prefix: a missing local file, an
         // undecodable OGG, an unloadable WAV, a missing file on the server, and a null record.
         foreach ((Record record, string error) in new[] { (new Record(Path.Combine(dir, "missing.mp3")), "error File not found"), (new Record(Path.Combine(dir, "bad.ogg")), "error Could not decode"),
                     (new Record(Path.Combine(dir, "bad.wav")), "error Could not load"), (new Record(server.Url + "missing.mp3"), "error Could not open"), (null, "error 'Record' is null") })
         {
            log.Clear();
            Turntable t = deck(record);
            t.Play();
            EngineHost.RunFor(0.5f);
            Assert.False(t.isPlayback);
            // The error entry comes last, after playback end.
            Assert.Equal("playback end", log[log.Count - 2]);
            Assert.StartsWith(error, log.Last());
         }
      }
   }
}
