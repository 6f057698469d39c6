/*
 * Tests three audio tools on decks that play synthetic tone clips, each together with its demo GUI
 * or controller script. The deck helper builds a sine clip of the given length and puts it on a
 * new Turntable. Each test sets a tool property, steps or runs the engine, and checks deck
 * volumes, label text, or the order and timing of raised event points.
 */
using System.Collections.Generic;
using System.Globalization;
using Crosstales.DJ;
using Crosstales.DJ.Demo;
using Record = Crosstales.DJ.Model.Record;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Tool;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>CrossFader, RecordFader and Eventer, each through the demo script that uses it.</summary>
public class ToolTests
{
   public ToolTests()
   {
      EngineHost.Reset();
      // With invariant culture the labels format 25.00 and 2.5 with a dot on any machine.
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
   }

   /// <summary>A deck with a record of a tone clip (8 kHz mono).</summary>
   private static Turntable deck(float seconds)
   {
      // Samples are seconds × 8000, so 6 s gives 48000; the int cast drops any fraction.
      AudioClip clip = AudioClip.Create("tone", (int)(seconds * 8000), 1, 8000, false);
      float[] data = new float[clip.samples];
      // A sine at 0.3 radians per sample with amplitude 0.5, so every value lies within ±0.5.
      for (int i = 0; i < data.Length; i++)
         data[i] = Mathf.Sin(i * 0.3f) * 0.5f;
      clip.SetData(data, 0);
      return TestSupport.Add<Turntable>(t => t.Record = new Record(clip));
   }

   [Fact]
   public void CrossFader_SetsBothVolumes_GuiShowsPosition()
   {
      Turntable a = deck(1f), b = deck(1f);
      CrossFader fader = TestSupport.Add<CrossFader>(f => { f.PlayerA = a; f.PlayerB = b; });
      Text text = TestSupport.Add<Text>();
      TestSupport.Add<GUICrossFader>(g => { g.Fader = fader; g.FaderText = text; });

      // At 0.25 the fader is a quarter of the way toward B, so A gets 1 − 0.25 = 0.75 and B 0.25;
      // after a step the GUI shows the position as a percentage with two decimals.
      fader.FaderPosition = 0.25f;
      EngineHost.Step();
      Assert.Equal("Cross fader: 25.00 %", text.text);
      Assert.Equal(0.75f, a.Volume, 3);
      Assert.Equal(0.25f, b.Volume, 3);

      // At the B end A is silent and B at full volume.
      fader.FaderPosition = 1f;
      EngineHost.Step();
      Assert.Equal(0f, a.Volume, 3);
      Assert.Equal(1f, b.Volume, 3);
   }

   [Fact]
   public void RecordFader_FadesInAndOut_GuiShowsFadeTimeOrOff()
   {
      Turntable t = deck(6f);
      // The expectations below show 1.9, and later 1, both read as off, while 2 and 2.5 are shown
      // as numbers, whole values without decimals.
      RecordFader fader = TestSupport.Add<RecordFader>(f => { f.Player = t; f.FadeTime = 1.9f; });
      Text text = TestSupport.Add<Text>();
      TestSupport.Add<GUIRecordFader>(g => { g.Fader = fader; g.FaderText = text; });
      EngineHost.Step();
      Assert.Equal("Fade Time: off", text.text);

      fader.FadeTime = 2f;
      EngineHost.Step();
      Assert.Equal("Fade Time: 2", text.text);
      fader.FadeTime = 2.5f;
      EngineHost.Step();
      Assert.Equal("Fade Time: 2.5", text.text);

      fader.FadeTime = 2f;
      // On a 6 s record with a 2 s fade, volume starts near 0, is about half at 1 s, full by 3 s,
      // and about half again at 5 s, 1 s before the end.
      t.Play();
      Assert.True(EngineHost.RunUntil(() => t.isAudioPlaying, 2f));
      Assert.True(t.Volume < 0.1f);
      Assert.True(EngineHost.RunUntil(() => t.Elapsed >= 1f, 3f));
      // A step after each wait lets the fader apply the volume for the time reached.
      EngineHost.Step();
      Assert.InRange(t.Volume, 0.4f, 0.6f);
      Assert.True(EngineHost.RunUntil(() => t.Elapsed >= 3f, 3f));
      EngineHost.Step();
      Assert.Equal(1f, t.Volume, 3);
      Assert.True(EngineHost.RunUntil(() => t.Elapsed >= 5f, 3f));
      EngineHost.Step();
      Assert.InRange(t.Volume, 0.4f, 0.6f);

      // turned off: full volume again
      fader.FadeTime = 1f;
      EngineHost.Step();
      Assert.Equal(1f, t.Volume, 3);
   }

   [Fact]
   public void Eventer_RaisesEachPointOncePerRecord_EventControllerShowsItsObject()
   {
      Turntable t = deck(2f);
      // On a 2 s clip the three points fall at 0.5 s directly, at 50 % of 2 s = 1 s, and at 12000
      // samples / 8000 Hz = 1.5 s.
      EventPoint seconds = new EventPoint { Mode = PointMode.SECONDS, EventTimePosition = 0.5f };
      EventPoint percent = new EventPoint { Mode = PointMode.PERCENT, EventPosition = 0.5f };
      EventPoint samples = new EventPoint { Mode = PointMode.SAMPLES, EventSamplePosition = 12000 };
      // Registered in reverse time order, yet expected to be raised in time order: seconds,
      // percent, then samples.
      Eventer eventer = TestSupport.Add<Eventer>(e => { e.Player = t; e.EventPoints = new[] { samples, percent, seconds }; });
      GameObject shown = new GameObject("Shown");
      TestSupport.Add<EventController>(c => { c.Event = eventer; c.EventObject = shown; });
      List<(Record, EventPoint, float)> reached = new List<(Record, EventPoint, float)>();
      // Keeps the record, the point and the deck's Elapsed at each raise, for the timing ranges
      // checked below.
      eventer.OnEventPositionReached += (r, p) => reached.Add((r, p, t.Elapsed));
      EngineHost.Step();
      // The controller keeps its object hidden until a point is reached.
      Assert.False(shown.activeSelf);

      t.Play();
      Assert.True(EngineHost.RunUntil(() => t.isAudioPlaying, 2f));
      // 0.4 s is before the first point at 0.5 s, so nothing has been raised yet.
      EngineHost.RunFor(0.4f);
      Assert.Empty(reached);
      Assert.False(shown.activeSelf);

      // After the record ends the list must hold each point exactly once.
      Assert.True(EngineHost.RunUntil(() => !t.isAudioPlaying, 3f));
      EngineHost.Step();
      Assert.Equal(new[] { seconds, percent, samples }, reached.ConvertAll(x => x.Item2));
      Assert.All(reached, x => Assert.Same(t.CurrentRecord, x.Item1));
      // Each point is raised within 0.1 s after its position.
      Assert.InRange(reached[0].Item3, 0.5f, 0.6f);
      Assert.InRange(reached[1].Item3, 1f, 1.1f);
      Assert.InRange(reached[2].Item3, 1.5f, 1.6f);
      Assert.True(shown.activeSelf);
   }
}
