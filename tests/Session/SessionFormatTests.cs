/*
 * Tests the session helpers that format durations and check text scripts, and the reading of old
 * alpha session files. Text scripts are lines of offset|duration|text, and the same inputs go
 * through SessionUtils.MeasureTextScript and a HypnoScriptPresenter, which must agree. The alpha
 * test writes a Session_1_1_Alpha1 under the type name Session and reads it back through the
 * assembly's internal typeconvertor binder. It then upgrades the result with getFixedSession,
 * splits it into core and addendum, and joins them again.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class SessionFormatTests
{
   public SessionFormatTests() => EngineHost.Reset();

   /// <summary>
   /// Zero parts are left out and units are singular at 1: 90000 s = 25 h gives 1 day, 1 hour,
   /// 176400 s = 49 h gives 2 days, 1 hour, and 0 gives an empty string.
   /// </summary>
   [Theory]
   [InlineData(0, "")]
   [InlineData(61, "1 minute, 1 second")]
   [InlineData(7322, "2 hours, 2 minutes, 2 seconds")]
   [InlineData(90000, "1 day, 1 hour")]
   [InlineData(176400, "2 days, 1 hour")]
   public void LengthFormatted(float seconds, string expected) => Assert.Equal(expected, SessionUtils.getLengthFormatted(seconds));

   /// <summary>
   /// A valid script's length is where its last line ends, 4 + 1 = 5 here, with CRLF, blank lines
   /// and spaces around numbers accepted; an empty, malformed or out-of-order script, or one with
   /// blank text, gives −1.
   /// </summary>
   [Theory]
   [InlineData("0|2|One\r\n2.5|1.5|Two\n\n4| 1 |  Three", 5)]
   [InlineData("", -1)]
   [InlineData("0|2|One\n3|1", -1)]          // a wrong field count
   [InlineData("0|2|One|x", -1)]
   [InlineData("5|1|One\n2|1|Two", -1)]      // the offset goes back
   [InlineData("0|3|One\n2|1|Two", -1)]      // it starts before the last line ends
   [InlineData("0|2|One\n3|x|Two", -1)]
   [InlineData("0|2|   ", -1)]
   public void MeasureTextScript(string script, float expected)
   {
      Assert.Equal(expected, SessionUtils.MeasureTextScript(script));
      // the presenter takes what MeasureTextScript accepts, with its length
      HypnoScriptPresenter presenter = new GameObject("Script").AddComponent<HypnoScriptPresenter>();
      Assert.Equal(expected >= 0, presenter.InitWithTextScript(script));
      // A refused script leaves the presenter with length 0.
      Assert.Equal(Math.Max(expected, 0), presenter.getLength());
   }

   /// <summary>
   /// Writes the alpha class under the bare type name Session, the form the binder under test
   /// reads.
   /// </summary>
   private sealed class AlphaWriter : SerializationBinder
   {
      /// <summary>
      /// Consulted only when reading, which this binder is never used for.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName) => null;

      public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
      {
         assemblyName = serializedType.Assembly.FullName;
         // All other types keep their full names.
         typeName = serializedType == typeof(Session_1_1_Alpha1) ? "Session" : serializedType.FullName;
      }
   }

   [Fact]
   public void AlphaFileReadThroughBinder()
   {
      Session_1_1_Alpha1 alpha = new Session_1_1_Alpha1
      {
         Name = "Alpha", formatVersion = 0, IsLooping = true, HypnoticEffect = "Waves", textScript = "0|2|One",
         audiofile = new Session.AudioFile { Path = "a.ogg" }, textscriptLength = 2, audiolength = 61,
         mindSyncSettings = new Session.MindSyncSettings { UseIsochronicTones = true, CustomLength = 30 },
         IconData = new byte[] { 1, 2 }, ContainsIconPng = true,
      };
      MemoryStream file = new MemoryStream();
      new BinaryFormatter { Binder = new AlphaWriter() }.Serialize(file, alpha);
      file.Position = 0;

      // the file's type is "Session": the binder reads it as the alpha class
      SerializationBinder binder = (SerializationBinder)Activator.CreateInstance(typeof(Session_1_1_Alpha1).Assembly.GetType("typeconvertor"), true);
      // getFixedSession carries every field into a Session_1_1 and raises formatVersion from 0 to
      // 1, as the tuple below checks.
      Session_1_1 fixedSession = ((Session_1_1_Alpha1)new BinaryFormatter { Binder = binder }.Deserialize(file)).getFixedSession();

      Assert.Equal(("Alpha", 1, true, "Waves", "0|2|One", "a.ogg", 2f, 61f, true, 30f, true, 2),
         (fixedSession.Name, fixedSession.formatVersion, fixedSession.IsLooping, fixedSession.HypnoticEffect,
          fixedSession.textScript, fixedSession.audiofile.Path, fixedSession.textscriptLength, fixedSession.Audiolength,
          fixedSession.mindSyncSettings.UseIsochronicTones, fixedSession.mindSyncSettings.CustomLength,
          fixedSession.ContainsIconPng, fixedSession.IconData.Length));

      // split again into the core and the addendum of a version 1 file
      Session core = fixedSession.getSessionCore();
      SessionAddendumV1 addendum = fixedSession.getAddedndumV1();
      // The core keeps the version and name, and the addendum keeps the two lengths.
      Assert.Equal((1, "Alpha", 2f, 61f), (core.formatVersion, core.Name, addendum.textscriptLength, addendum.Audiolength));
      Session_1_1 joined = new Session_1_1(core, null);
      // Joining with a null addendum leaves both lengths at 0.
      Assert.Equal((0f, 0f), (joined.textscriptLength, joined.Audiolength));
   }
}
