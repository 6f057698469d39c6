/*
 * Plays session files from start to end in a SessionScene and checks what the player shows and
 * does over time. Each test writes a session file into a fresh persistent data path and builds a
 * scene whose configure callback points the general settings at that file. It then runs simulated
 * time while sampling the script and subliminal texts, the strobe, the picture and the audio. The
 * cases cover looping and its override, legacy files upgraded on load, refused and unsupported
 * input, the demo time cap of a hard-coded session, and a MindMassage prefab session whose strobe
 * slows down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class SessionPlayTests
{
   public SessionPlayTests()
   {
      EngineHost.Reset();
      // Each test gets its own persistent data path, so files written by one test are not seen by
      // another.
      TestSupport.UseNewPersistentDataPath();
   }

   /// <summary>
   /// The script line starts at 0.1 s and lasts 0.5 s, so it ends at 0.6 s; the subliminals hold a
   /// blank line between Sink and Deeper; the strobe goes from 10 down to 4.
   /// </summary>
   private static Session NewSession(string audio, bool looping, int formatVersion) => new Session
   {
      Name = "Test", formatVersion = formatVersion, IsLooping = looping, HypnoticEffect = "Waves",
      audiofile = new Session.AudioFile { Path = audio },
      textScript = "0.1|0.5|Relax now",
      textSubliminals = new Session.TextSubliminals { Subliminals = "Sink\n\nDeeper" },
      TextSubliminalsSettings = new Session.SubliminalSettings { DisplayTime = 0.1f, PauseTime = 0.1f },
      ImageSubliminalsSettings = new Session.SubliminalSettings { DisplayTime = 0.1f, PauseTime = 0.1f },
      mindSyncSettings = new Session.MindSyncSettings { UseBinauralBeats = true, UseSlowStrobe = true, StartFrequency = 10, EndFrequency = 4 },
   };

   /// <summary>
   /// Columns: audio file, its expected length in seconds, the session's IsLooping, whether the
   /// override is set, the override's loop value, and whether to write a legacy version 0 file
   /// without an addendum.
   /// </summary>
   [Theory]
   [InlineData("sess_tone.mp3", 1.26f, true, false, false, false)]  // the session loops
   [InlineData("sess_tone.ogg", 1.5f, false, true, true, false)]    // the override loops it
   [InlineData("sess_tone.wav", 1.0f, true, true, false, true)]     // the override stops it; a legacy file
   public void SessionFilePlays(string audio, float audioLength, bool looping, bool overrideSet, bool overrideLoop, bool legacy)
   {
      string path = SessionScene.WriteSessionFile("s1", NewSession(audio, looping, legacy ? 0 : 1),
         legacy ? null : new SessionAddendumV1 { Audiolength = audioLength, textscriptLength = 0.6f }, audio, true);
      // Kept to check later that a file in the current format is left unchanged.
      byte[] written = File.ReadAllBytes(path);
      SessionScene s = new SessionScene(sc =>
      {
         sc.General.SessionFile = path;
         sc.General.overrideIsSet = overrideSet;
         sc.General.overrideShouldLoop = overrideLoop;
         // Quality level 3 set on the VR manager is expected to reach QualitySettings.
         sc.Go("VR").AddComponent<MmmVrManager>().SessionQualityLevel = 3;
      });

      Assert.True(EngineHost.RunUntil(() => s.Audio.isPlaying, 3));
      float start = Time.time;
      float length = s.Audio.clip.length;
      // The loaded clip must be within 0.1 s of the expected length.
      Assert.InRange(length, audioLength - 0.1f, audioLength + 0.1f);
      Assert.True(s.Sync.AudioSource.isPlaying);
      Assert.Equal(3, QualitySettings.GetQualityLevel());
      Assert.False(s.Tunnel.activeSelf);
      // HypnoticEffect Waves turns the waves object on and the tunnel off.
      Assert.True(s.Waves.activeSelf);

      HashSet<string> shown = new HashSet<string>(), pictures = new HashSet<string>();
      bool strobe = false, pictureOn = false, pictureOff = false;
      // Samples at every step until quit or until one clip length plus 0.2 s has run, gathering
      // everything that appears.
      EngineHost.RunUntil(() =>
      {
         shown.Add(s.ScriptText.text);
         shown.Add(s.SubText.text);
         strobe |= s.Strobe.color.a > 0;
         pictureOn |= s.Picture.enabled;
         if (s.Picture.enabled) pictures.Add($"{s.Picture.texture.name} {s.Picture.texture.width}x{s.Picture.texture.height}");
         pictureOff |= !s.Picture.enabled;
         return EngineHost.QuitRequested;
      }, length + 0.2f);
      // Only these texts may ever appear, so the blank subliminal line is never shown.
      Assert.Superset(new HashSet<string> { "", "Relax now", "Sink", "Deeper" }, shown);
      Assert.True(strobe && pictureOn && pictureOff);
      // The only picture shown is one.png, as a 1×1 texture.
      Assert.Equal(new[] { "one.png 1x1" }, pictures); // notes.txt is no image: skipped

      // A set override decides looping; without one, the session's IsLooping does.
      bool loops = overrideSet ? overrideLoop : looping;
      if (loops)
      {
         // restarted: playing again, the script from its start, no quit
         Assert.False(EngineHost.QuitRequested);
         Assert.True(s.Audio.isPlaying);
         // 0.2 s after the restart the script time lies between 0.1 and 0.6 s, inside its only
         // line.
         Assert.Equal("Relax now", s.ScriptText.text);
      }
      else
      {
         Assert.True(EngineHost.QuitRequested);
         // Quit comes when the clip ends, within 0.05 s.
         Assert.InRange(Time.time - start, length - 0.05f, length + 0.05f);
      }

      // A legacy file is saved again as a version 1 core followed by an addendum holding the
      // measured audio length and the script length 0.1 + 0.5 = 0.6.
      if (legacy)
      {
         using FileStream file = File.OpenRead(path);
         BinaryFormatter bf = new BinaryFormatter();
         Session core = (Session)bf.Deserialize(file);
         // The second object is read from the same stream, right after the core.
         SessionAddendumV1 addendum = (SessionAddendumV1)bf.Deserialize(file);
         Assert.Equal(1, core.formatVersion);
         Assert.Equal("Relax now", core.textScript.Split('|')[2]);
         Assert.Equal(length, addendum.Audiolength);
         Assert.Equal(0.6f, addendum.textscriptLength, 3);
      }
      else
      {
         // A file already in the current format is not rewritten.
         Assert.Equal(written, File.ReadAllBytes(path));
      }
   }

   [Fact]
   public void LegacySessionWithoutBrainSyncStarts()
   {
      Session session = NewSession("sess_tone.ogg", false, 0);
      // A version 0 file with no mind sync settings at all.
      session.mindSyncSettings = null;
      string path = SessionScene.WriteSessionFile("s3", session, null, "sess_tone.ogg");
      SessionScene s = new SessionScene(sc => sc.General.SessionFile = path);
      Assert.True(EngineHost.RunUntil(() => s.Audio.isPlaying, 3));
      // Without mind sync settings the sync object stays inactive while the audio plays.
      Assert.False(s.Sync.gameObject.activeSelf);
      using FileStream file = File.OpenRead(path);
      // Loading upgrades the file to version 1 and saves it.
      Assert.Equal(1, ((Session)new BinaryFormatter().Deserialize(file)).formatVersion); // filled up and saved
   }

   [Serializable]
   public sealed class NotASession
   {
      /// <summary>
      /// Static, so the test can see whether any instance was built during deserialization.
      /// </summary>
      public static bool Built;

      /// <summary>
      /// Runs only if the formatter builds a NotASession from the stream.
      /// </summary>
      [OnDeserialized]
      private void built(StreamingContext context) => Built = true;
   }

   [Fact]
   public void FileWithoutASessionIsRefused()
   {
      string path = Path.Combine(Application.persistentDataPath, "other.session");
      using (FileStream file = File.Create(path)) new BinaryFormatter().Serialize(file, new NotASession());
      NotASession.Built = false;
      string log = SessionScene.CaptureLog(() =>
      {
         new SessionScene(sc => sc.General.SessionFile = path);
         EngineHost.RunFor(1);
      });
      // The loader must refuse the type before building it and log the nested type's full name,
      // with no NullReferenceException afterwards.
      Assert.False(NotASession.Built); // no other type is made from a session file
      Assert.Contains("Error: not a session type: SessionPlayTests+NotASession", log);
      Assert.DoesNotContain("NullReferenceException", log);
   }

   [Fact]
   public void UnsupportedAudioTypeIsLogged()
   {
      Session session = NewSession("tone.flac", false, 1);
      // Written with an empty addendum and no audio file argument.
      string path = SessionScene.WriteSessionFile("s2", session, new SessionAddendumV1());
      SessionScene s = null;
      string log = SessionScene.CaptureLog(() =>
      {
         s = new SessionScene(sc => sc.General.SessionFile = path);
         EngineHost.RunFor(2);
      });
      Assert.Contains("unsupported file type: .flac", log);
      Assert.False(s.Sync.AudioSource.isPlaying);
      // After the error the scene keeps running without quitting until Escape is pressed and a
      // step runs.
      Assert.False(EngineHost.QuitRequested);
      EngineHost.PressKey(KeyCode.Escape);
      EngineHost.Step();
      Assert.True(EngineHost.QuitRequested);
   }

   [Fact]
   public void HardCodedSessionIsCappedInDemoMode()
   {
      SessionScene s = new SessionScene(sc =>
      {
         // Sets the manager's private flag so the hard-coded session is used instead of a file.
         SessionScene.SetPrivate(sc.Manager, "OverrideForHardCodedSession", true);
         // The second line starts at 3000 s and lasts 5 s, so the script runs 3005 s.
         sc.Script.HardCodedTextScript = "1|2|Hello\n3000|5|Late";
         sc.Sync.HardcodedSettings = new Session.MindSyncSettings { UseSlowStrobe = true, StartFrequency = 8, EndFrequency = 2 };
      });
      Assert.True(EngineHost.RunUntil(() => s.ScriptText.text == "Hello", 3));
      Assert.True(s.Strobe.color.a > 0);
      // the script is 3005 s; the store says "not owned": the demo cap ends it at 1800 s
      Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 1900, 1));
      Assert.InRange(Time.time, 1800, 1803);
      // The script text is cleared when the session ends at the cap.
      Assert.Equal("", s.ScriptText.text);
   }

   [Fact]
   public void MindMassagePrefabSession()
   {
      SessionScene s = new SessionScene(sc =>
      {
         GameObject prefab = new GameObject("MM prefab");
         // Kept inactive while its MindMassage is configured.
         prefab.SetActive(false);
         MindMassage mm = prefab.AddComponent<MindMassage>();
         mm.Length = 20;
         mm.UseIsochronicTones = true;
         mm.UseSlowStrobe = true;
         mm.StartFrequency = 10;
         mm.EndFrequency = 2;
         sc.General.MindMassagePrefab = prefab;
         // A hard-coded script is given too, yet the script object is expected to stay inactive in
         // a MindMassage session.
         sc.Script.HardCodedTextScript = "1|2|not shown";
      });
      Assert.True(EngineHost.RunUntil(() => s.Sync.AudioSource.isPlaying, 2, 0.01f));
      float start = Time.time;
      Assert.False(s.Script.gameObject.activeSelf);

      // the strobe's frequency goes down over the session: count its rises in the first and the last 2 s
      int Rises(float seconds)
      {
         int rises = 0;
         // high starts true, so a strobe that is already bright at the first sample is not counted
         // as a rise.
         bool high = true;
         EngineHost.RunUntil(() =>
         {
            // The strobe counts as high above half its maximum alpha, and a rise is a change from
            // low to high between steps.
            bool now = s.Strobe.color.a > s.Sync.StrobeMaxAlpha / 2;
            if (now && !high) rises++;
            high = now;
            return false;
         }, seconds, 0.01f);
         return rises;
      }
      // The first window is 0 to 2 s; after 16 s more, the last window is 18 to 20 s of the 20 s
      // session.
      int first = Rises(2);
      EngineHost.RunFor(16);
      int last = Rises(2);
      // Near 10 Hz a 2 s window gives about 20 rises; near the 2 Hz end it gives only about 4 to
      // 6.
      Assert.InRange(first, 17, 21);
      Assert.InRange(last, 4, 6);
      Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 1));
      // The session quits once its Length of 20 s has passed, within 0.1 s.
      Assert.InRange(Time.time - start, 19.9f, 20.1f);
   }
}
