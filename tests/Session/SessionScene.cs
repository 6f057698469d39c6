/*
 * Builds a session scene in the way a scene file loads one: each object starts inactive, then the
 * components are added and wired into a SessionManager, and only after that are all objects
 * activated together. Because of this order, every component sees its fields already set when it
 * wakes. An optional setup callback runs after the wiring and before activation, so a test can
 * change or add to the scene in that window. Static helpers also set non-public fields by
 * reflection, write a serialized session file with its folder of audio and pictures, and capture
 * console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The session scene as the scene file holds it: objects made inactive, fields set, then activated.</summary>
public sealed class SessionScene
{
   public SessionManager Manager;
   public GeneralManager General;
   public HypnoScriptPresenter Script;
   public TextSubliminalsManager TextSubs;
   public PictureSubliminalManager Pictures;
   public BrainSyncDown Sync;
   public SpiralChanger Spirals;
   public AudioSource Audio;
   public Text ScriptText, SubText;
   public Image Strobe;
   public RawImage Picture;
   public GameObject Tunnel, Waves;
   /// <summary>
   /// Holds every object made through Go, in creation order, so the constructor can activate them
   /// all at once.
   /// </summary>
   private readonly List<GameObject> objects = new List<GameObject>();

   /// <summary>
   /// The setup callback receives the fully wired scene while it is still inactive, so values it
   /// changes (for example SecondsToStart) are in place before any component wakes.
   /// </summary>
   public SessionScene(Action<SessionScene> setup = null)
   {
      Audio = Go("Audio").AddComponent<AudioSource>();
      GameObject script = Go("Script");
      Script = script.AddComponent<HypnoScriptPresenter>();
      Script.ScriptText = ScriptText = script.AddComponent<Text>();
      GameObject subs = Go("TextSubs");
      TextSubs = subs.AddComponent<TextSubliminalsManager>();
      TextSubs.SubliminalText = SubText = subs.AddComponent<Text>();
      GameObject pics = Go("PicSubs");
      Pictures = pics.AddComponent<PictureSubliminalManager>();
      Pictures.SubliminalImage = Picture = pics.AddComponent<RawImage>();
      GameObject sync = Go("BrainSync");
      Sync = sync.AddComponent<BrainSyncDown>();
      Sync.AudioSource = sync.AddComponent<AudioSource>();
      Sync.StrobeImage = Strobe = sync.AddComponent<Image>();
      Tunnel = Go("Tunnel");
      Waves = Go("Waves");
      Spirals = Go("Spirals").AddComponent<SpiralChanger>();
      // Tunnel comes first and Waves second; the spiral changer receives them in this order.
      Spirals.Spirals = new[] { Tunnel, Waves };
      Go("Quit").AddComponent<QuitSessionOnEscape>();
      General = Go("General").AddComponent<GeneralManager>();
      Manager = Go("SessionManager").AddComponent<SessionManager>();
      Manager.AudioFile = Audio;
      Manager.HypnoScript = Script;
      Manager.TextSubliminalsManager = TextSubs;
      Manager.PictureSubliminalManager = Pictures;
      Manager.MindSyncManager = Sync;
      Manager.SpiralChanger = Spirals;
      Manager.SecondsToStart = 0.5f;
      setup?.Invoke(this);
      // Objects that the setup callback creates through Go are in the list too, so they are also
      // activated here. Objects made through Go after the constructor has returned stay inactive.
      foreach (GameObject go in objects) go.SetActive(true);
   }

   /// <summary>
   /// Each object is created inactive and registered for the single activation pass.
   /// </summary>
   public GameObject Go(string name)
   {
      GameObject go = new GameObject(name);
      go.SetActive(false);
      objects.Add(go);
      return go;
   }

   /// <summary>
   /// Looks up an instance field, public or not, on the target's runtime type. If no field has that
   /// name, GetField returns null and the call throws NullReferenceException.
   /// </summary>
   public static void SetPrivate(object target, string field, object value) =>
      target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

   /// <summary>Writes a session file (and its audio, pictures) into the persistent data folder; returns its path.</summary>
   public static string WriteSessionFile(string name, Session session, SessionAddendumV1 addendum, string audioData = null, bool picture = false)
   {
      string folder = Path.Combine(Application.persistentDataPath, ".v1Sessions", name);
      Directory.CreateDirectory(folder);
      // The test data file is copied under the name given by session.audiofile.Path. File.Copy
      // throws if that file already exists.
      if (audioData != null) File.Copy(TestSupport.Data(audioData), Path.Combine(folder, session.audiofile.Path));
      if (picture)
      {
         Directory.CreateDirectory(Path.Combine(folder, "sublimpics"));
         File.WriteAllBytes(Path.Combine(folder, "sublimpics", "one.png"), Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
         // Puts a file that is not an image beside the PNG in the same folder.
         File.WriteAllText(Path.Combine(folder, "sublimpics", "notes.txt"), "not a picture");
      }
      string path = Path.Combine(Application.persistentDataPath, name + ".session");
      using (FileStream file = File.Create(path))
      {
         BinaryFormatter bf = new BinaryFormatter();
         bf.Serialize(file, session);
         // The addendum is written right after the session in the same stream, so a reader has to
         // deserialize the session first. Without an addendum, the file holds only the session.
         if (addendum != null) bf.Serialize(file, addendum);
      }
      return path;
   }

   public static string CaptureLog(Action action)
   {
      TextWriter old = Console.Out;
      StringWriter log = new StringWriter();
      Console.SetOut(log);
      // The finally block restores the previous writer even if the action throws. In that case the
      // exception propagates and the captured text is lost.
      try { action(); } finally { Console.SetOut(old); }
      return log.ToString();
   }
}
