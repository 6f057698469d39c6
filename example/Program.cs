// The example host: does the engine's part for the two scenes. It builds a scene in code, as the engine
// would load one (objects inactive, components added, fields set, then activated), and runs frames in
// real time through the engine stand-in, printing each text that changes as "name: text".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Crosstales.DJ;
using Crosstales.DJ.Demo;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
   /// <summary>
   /// Holds keys typed on the console: the reader thread adds them and the frame loop takes them,
   /// so the loop never waits on input.
   /// </summary>
   private static readonly ConcurrentQueue<char> keys = new ConcurrentQueue<char>();

   public static int Main(string[] args)
   {
      // Needs exactly two arguments, the first being 'dj' or 'session'; otherwise prints usage and
      // exits with code 2.
      if (args.Length != 2 || args[0] != "dj" && args[0] != "session")
      {
         Console.WriteLine("usage: dj PATH (a folder, playlist file or URL) | session FILE");
         return 2;
      }

      EngineHost.RealTime = true;
      // The session scene returns null, since it has no later change.
      Action changePath = args[0] == "dj" ? DjScene(args[1]) : SessionScene(args[1]);
      // A background thread, so a blocked read does not keep the process alive after the loop
      // ends.
      new Thread(readKeys) { IsBackground = true }.Start();

      // Runs frames until EngineHost.QuitRequested is set.
      for (int frame = 0; !EngineHost.QuitRequested; frame++)
      {
         // Queued keys are pressed before the step, so the components see them in that frame.
         while (keys.TryDequeue(out char key))
         {
            switch (char.ToUpperInvariant(key))
            {
               case 'S': EngineHost.PressKey(KeyCode.S); break;
               case 'W': EngineHost.PressKey(KeyCode.W); break;
               case ' ': EngineHost.PressKey(KeyCode.Space); break;
               case 'A': EngineHost.PressKey(KeyCode.A); break;
               case 'D': EngineHost.PressKey(KeyCode.D); break;
               // Character 27 is the Escape key as typed on a console.
               case '\u001b': EngineHost.PressKey(KeyCode.Escape); break;
               case 'Q': Application.Quit(); break;
            }
         }

         // Each frame advances the scene by 0.02 s.
         EngineHost.Step(0.02f);

         // The path is set after the scene has run two frames, so it reaches a running scene as a
         // change; the session scene has none, hence ?.
         if (frame == 1)
            changePath?.Invoke();

         // Multi-line texts are joined with ' | ' so that each change stays on one output line.
         foreach (Text text in EngineHost.TakeChangedTexts())
            Console.WriteLine(text.name + ": " + text.text?.Replace(Environment.NewLine, " | "));
      }

      return 0;
   }

   private static void readKeys()
   {
      while (true)
      {
         // Redirected input is read character by character; an interactive console reads keys
         // without echoing them.
         int c = Console.IsInputRedirected ? Console.In.Read() : Console.ReadKey(true).KeyChar;
         // Only the end of redirected input gives a negative value, which ends the thread.
         if (c < 0)
            return;
         keys.Enqueue((char)c);
      }
   }

   /// <summary>
   /// Objects start inactive so that components can be added and fields set before they run, as in
   /// a loaded scene; a child keeps its own inactive state.
   /// </summary>
   private static GameObject go(string name, GameObject parent = null)
   {
      GameObject obj = new GameObject(name);
      obj.SetActive(false);
      if (parent != null)
         obj.transform.SetParent(parent.transform);
      return obj;
   }

   private static T ui<T>(string name, GameObject parent) where T : Component => go(name, parent).AddComponent<T>();

   /// <summary>
   /// The Image gives the button a graphic, as a scene button would have; the listener is its click
   /// action.
   /// </summary>
   private static Button button(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
   {
      Button b = ui<Button>(name, parent);
      b.gameObject.AddComponent<Image>();
      b.onClick.AddListener(onClick);
      return b;
   }

   /// <summary>The player scene; returns the user's path change, made once the scene runs.</summary>
   private static Action DjScene(string path)
   {
      GameObject canvas = go("Canvas");
      GameObject providerObject = go("Provider");
      BaseRecordProvider provider;
      Action change;
      // A folder is read by RecordProviderPath, anything else by RecordProviderPlaylist: an
      // existing file is made absolute and any other value is passed on as a URL. The path itself
      // is assigned later, through the returned action.
      if (Directory.Exists(path))
      {
         RecordProviderPath p = providerObject.AddComponent<RecordProviderPath>();
         provider = p;
         change = () => p.Path = path;
      }
      else
      {
         RecordProviderPlaylist p = providerObject.AddComponent<RecordProviderPlaylist>();
         p.URL = string.Empty; // a scene holds an unset string field as empty
         provider = p;
         change = () => p.URL = File.Exists(path) ? Path.GetFullPath(path) : path;
      }

      // The set draws records from the single provider, and the player plays them on the
      // turntable, starting by itself.
      RecordSet set = go("RecordSet").AddComponent<RecordSet>();
      set.RecordProviders = new[] { provider };
      Turntable turntable = go("Turntable").AddComponent<Turntable>();
      SimplePlayer player = go("SimplePlayer").AddComponent<SimplePlayer>();
      player.Set = set;
      player.Turntable = turntable;
      player.PlayOnStart = true;

      GUIMain main = ui<GUIMain>("GUIMain", canvas);
      main.Name = ui<Text>("Name", canvas);
      main.Version = ui<Text>("Version", canvas);
      main.Scene = ui<Text>("Scene", canvas);
      main.TotalRecords = ui<Text>("TotalRecords", canvas);
      main.ElapsedTotalTime = ui<Text>("ElapsedTotalTime", canvas);

      GUIPlayRecord gui = ui<GUIPlayRecord>("GUIPlayRecord", canvas);
      gui.Player = player;
      gui.PlayButton = button("Play", canvas, player.Play);
      gui.StopButton = button("Stop", canvas, player.Stop);
      // One button toggles between pause and unpause, depending on player.isPaused.
      gui.PauseButton = button("Pause", canvas, () => { if (player.isPaused) player.UnPause(); else player.Pause(); });
      gui.NextButton = button("Next", canvas, player.Next);
      gui.PreviousButton = button("Previous", canvas, player.Previous);
      gui.MainImage = ui<Image>("MainImage", canvas);
      gui.Position = ui<Slider>("Position", canvas);
      gui.TagAreaDesc = ui<Text>("TagAreaDesc", canvas);
      gui.TagArea = ui<Text>("TagArea", canvas);
      gui.TurntableAreaDesc = ui<Text>("TurntableAreaDesc", canvas);
      gui.TurntableArea = ui<Text>("TurntableArea", canvas);
      gui.PlaylistAreaDesc = ui<Text>("PlaylistAreaDesc", canvas);
      gui.PlaylistArea = ui<Text>("PlaylistArea", canvas);
      gui.ErrorText = ui<Text>("ErrorText", canvas);

      GUITracks tracks = ui<GUITracks>("GUITracks", canvas);
      tracks.Player = player;
      tracks.TracksText = ui<Text>("Tracks", canvas);
      tracks.ScrollContent = ui<RectTransform>("ScrollContent", canvas);

      // The keyboard controller drives the same buttons the GUI shows.
      KeyboardController keyboard = ui<KeyboardController>("KeyboardController", canvas);
      keyboard.ButtonPlay = gui.PlayButton;
      keyboard.ButtonStop = gui.StopButton;
      keyboard.ButtonPause = gui.PauseButton;
      keyboard.ButtonNext = gui.NextButton;
      keyboard.ButtonPrevious = gui.PreviousButton;

      // Each root and its direct children are activated, providers first and the canvas last.
      foreach (GameObject root in new[] { providerObject, set.gameObject, turntable.gameObject, player.gameObject, canvas })
         activate(root);

      Console.WriteLine("Keys: S play, W stop, Space pause, A previous, D next, Q quit.");
      return change;
   }

   /// <summary>
   /// Children are switched on while the root is still inactive, so they all become active together
   /// when the root does; deeper descendants are not touched.
   /// </summary>
   private static void activate(GameObject root)
   {
      for (int i = 0; i < root.transform.childCount; i++)
         root.transform.GetChild(i).gameObject.SetActive(true);
      root.SetActive(true);
   }

   /// <summary>The session scene.</summary>
   private static Action SessionScene(string file)
   {
      // Builds the session objects and hands each one to the SessionManager; GeneralManager.Start
      // then finds that manager and loads the file, given as an absolute path.
      GameObject scene = go("Session");
      AudioSource audio = ui<AudioSource>("Audio", scene);
      HypnoScriptPresenter script = ui<HypnoScriptPresenter>("HypnoScript", scene);
      script.ScriptText = script.gameObject.AddComponent<Text>();
      TextSubliminalsManager subs = ui<TextSubliminalsManager>("TextSubliminals", scene);
      subs.SubliminalText = subs.gameObject.AddComponent<Text>();
      PictureSubliminalManager pictures = ui<PictureSubliminalManager>("PictureSubliminals", scene);
      pictures.SubliminalImage = pictures.gameObject.AddComponent<RawImage>();
      BrainSyncDown sync = ui<BrainSyncDown>("BrainSync", scene);
      // BrainSync gets its own AudioSource, separate from the session audio.
      sync.AudioSource = sync.gameObject.AddComponent<AudioSource>();
      sync.StrobeImage = sync.gameObject.AddComponent<Image>();
      SpiralChanger spirals = ui<SpiralChanger>("Spirals", scene);
      // Two spirals that SpiralChanger.SetSpiral can pick by name.
      spirals.Spirals = new[] { go("Tunnel", scene), go("Waves", scene) };
      ui<QuitSessionOnEscape>("QuitSessionOnEscape", scene);
      ui<GeneralManager>("GeneralManager", scene).SessionFile = Path.GetFullPath(file);

      SessionManager manager = ui<SessionManager>("SessionManager", scene);
      manager.AudioFile = audio;
      manager.HypnoScript = script;
      manager.TextSubliminalsManager = subs;
      manager.PictureSubliminalManager = pictures;
      manager.MindSyncManager = sync;
      manager.SpiralChanger = spirals;

      activate(scene);
      Console.WriteLine("Keys: Escape ends the session.");
      return null;
   }
}
