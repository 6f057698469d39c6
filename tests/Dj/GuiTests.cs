/*
 * Builds small UI object graphs from GameObjects and the demo GUI components, drives them with
 * EngineHost frames, key presses and elapsed time, and asserts what each script shows and does.
 * The constructor resets the engine, switches to a fresh persistent data path and sets the
 * invariant culture before every test, so tests do not share objects, saved files or number
 * formats. Tests add components, call EngineHost.Step, RunFor or RunUntil to let time pass, and
 * only then assert. Waits on slow work such as file scans, playback and provider loads poll with
 * time limits rather than fixed delays. The choose helper answers a console-driven selection
 * dialog by feeding it one line on Console.In.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Crosstales.Common.Util;
using Crosstales.DJ;
using Crosstales.DJ.Demo;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Crosstales.DJ.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The demo GUI scripts in scenes built as the engine loads them.</summary>
public class GuiTests
{
   /// <summary>
   /// Folder returned by UseNewPersistentDataPath; the controller tests save their database files
   /// under it so nothing leaks between tests.
   /// </summary>
   private readonly string persistent;

   public GuiTests()
   {
      // Reset comes first so that objects, scenes and time from an earlier test are gone before
      // this test builds its own.
      EngineHost.Reset();
      persistent = TestSupport.UseNewPersistentDataPath();
      // The invariant culture keeps formatted numbers such as slider.value.ToString("#0.0%")
      // identical to the strings the GUI writes, with a point as the decimal separator.
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
   }

   private static Text text(string name) => new GameObject(name).AddComponent<Text>();

   /// <summary>
   /// Creates a Button on a new GameObject and registers click as an onClick listener only when it
   /// is given; buttons without a listener just show state.
   /// </summary>
   private static Button button(string name, UnityAction click = null)
   {
      GameObject go = new GameObject(name);
      Button b = go.AddComponent<Button>();
      // An Image is assigned so the tests can read and compare b.image.color, which the provider
      // controller changes while it is locked.
      b.image = go.AddComponent<Image>();
      if (click != null)
         b.onClick.AddListener(click);
      return b;
   }

   private static InputField field()
   {
      GameObject go = new GameObject("Field");
      InputField f = go.AddComponent<InputField>();
      f.image = go.AddComponent<Image>();
      // White is the starting colour; the path controller test expects the field to return to
      // exactly Color.white once it unlocks.
      f.image.color = Color.white;
      return f;
   }

   /// <summary>
   /// Runs dialog while standard input holds answer plus a newline, so a dialog that reads one line
   /// from Console.In gets answer; an empty answer gives an empty line.
   /// </summary>
   private static string choose(string answer, Action dialog)
   {
      TextReader stdin = Console.In;
      Console.SetIn(new StringReader(answer + "\n"));
      // The finally block puts the original reader back even when dialog throws, so later console
      // reads are unaffected.
      try { dialog(); }
      finally { Console.SetIn(stdin); }
      // Returns the answer so a caller can reuse the same string in its asserts.
      return answer;
   }

   [Fact]
   public void GUIMain_SceneButtonsAndFullscreenToggle()
   {
      bool previous = false, next = false;
      EngineHost.RegisterScene(0, "Previous", () => previous = true);
      EngineHost.RegisterScene(3, "Next", () => next = true);
      Screen.fullScreen = false;
      Toggle toggle = new GameObject("Toggle").AddComponent<Toggle>();
      // The toggle starts on while the screen is windowed, so the false read after one Step shows
      // GUIMain set the toggle from Screen.fullScreen.
      toggle.isOn = true;
      GUIMain main = TestSupport.Add<GUIMain>(g => { g.FullscreenToogle = toggle; g.IndexPreviousScene = 0; g.IndexNextScene = 3; });
      EngineHost.Step();
      Assert.False(toggle.isOn);

      main.FullscreenEnabled(true);
      Assert.True(Screen.fullScreen);
      main.FullscreenEnabled(false);
      Assert.False(Screen.fullScreen);

      // NextScene does not switch at once: after one Step the scene callback has not run, and it
      // runs only once INVOKE_DELAY has passed; the extra 0.05 s is a margin.
      main.NextScene();
      EngineHost.Step();
      Assert.False(next);
      EngineHost.RunFor(Constants.INVOKE_DELAY + 0.05f);
      Assert.True(next);
      Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);

      // A second GUIMain with only the previous index set is enough to go back; the active scene
      // name then comes from the registration for index 0.
      TestSupport.Add<GUIMain>(g => g.IndexPreviousScene = 0).PreviousScene();
      EngineHost.RunFor(Constants.INVOKE_DELAY + 0.05f);
      Assert.True(previous);
      Assert.Equal("Previous", SceneManager.GetActiveScene().name);
   }

   [Fact]
   public void PlayerScene_GuiFilledFromEvents_KeysPressButtons_TracksAndStatisticsShown()
   {
      // The files are listed two first, then one; the tracks text below shows Gui One as entry 1,
      // so the list the GUI shows is not in the order the files were given.
      RecordProviderFile provider = TestSupport.Add<RecordProviderFile>(p => p.Files = new List<string> { TestSupport.Data("gui_two.mp3"), TestSupport.Data("gui_one.mp3") });
      RecordSet set = TestSupport.Add<RecordSet>(s => s.RecordProviders = new BaseRecordProvider[] { provider });
      Turntable deck = TestSupport.Add<Turntable>();
      SimplePlayer player = TestSupport.Add<SimplePlayer>(p => { p.Set = set; p.Turntable = deck; });
      Button play = button("Play", player.Play), stop = button("Stop", player.Stop), pause = button("Pause", player.Pause);
      Button next = button("Next", player.Next), previous = button("Previous", player.Previous);
      Image image = new GameObject("Main").AddComponent<Image>();
      image.color = new Color(0f, 0f, 1f, 1f);
      Slider slider = new GameObject("Slider").AddComponent<Slider>();
      Text tagDesc = text("TagDesc"), tag = text("Tag"), deckArea = text("Deck"), playlist = text("Playlist"), tracks = text("Tracks"), error = text("Error");
      Text total = text("Total"), time = text("Time");
      GUIPlayRecord gui = TestSupport.Add<GUIPlayRecord>(g =>
      {
         g.Player = player; g.PlayButton = play; g.StopButton = stop; g.PauseButton = pause; g.NextButton = next; g.PreviousButton = previous;
         g.MainImage = image; g.Position = slider; g.TagAreaDesc = tagDesc; g.TagArea = tag; g.TurntableArea = deckArea; g.PlaylistArea = playlist; g.ErrorText = error;
      });
      TestSupport.Add<GUITracks>(g => { g.Player = player; g.TracksText = tracks; });
      TestSupport.Add<KeyboardController>(k => { k.ButtonPlay = play; k.ButtonStop = stop; k.ButtonPause = pause; k.ButtonNext = next; k.ButtonPrevious = previous; });
      TestSupport.Add<GUIMain>(g => { g.TotalRecords = total; g.ElapsedTotalTime = time; });
      // Before the set has loaded, play, next and previous are disabled, stop is hidden and the
      // status text shows the stopped text.
      Assert.False(play.interactable || next.interactable || previous.interactable);
      Assert.False(stop.gameObject.activeSelf);
      Assert.Equal(Constants.TEXT_STOPPED, tagDesc.text);

      // The controls become usable only once the provider has read both files, which may take
      // several frames.
      Assert.True(EngineHost.RunUntil(() => play.interactable && next.interactable && previous.interactable, 2f));
      Assert.Equal("1) Gui One - " + Environment.NewLine + "2) Gui Two - " + Environment.NewLine, tracks.text);
      Assert.StartsWith("2 / 2" + Environment.NewLine, playlist.text);
      // Baseline of the global play counter, so the final check counts only the three plays
      // started in this test.
      int played = Context.TotalRecordsPlayed;

      // The keyboard controller maps S to play, D to next, A to previous and W to stop, as the
      // waits after each press show.
      EngineHost.PressKey(KeyCode.S);
      Assert.True(EngineHost.RunUntil(() => deck.isAudioPlaying, 2f));
      // Half a second of running lets the GUI refresh its texts, colours and slider from the
      // playing deck.
      EngineHost.RunFor(0.5f);
      Assert.Equal("Gui One", deck.CurrentRecord.Title);
      Assert.False(play.gameObject.activeSelf);
      Assert.True(stop.gameObject.activeSelf && pause.gameObject.activeSelf);
      Assert.Equal((Color)gui.PlayColor, image.color);
      Assert.Equal(deck.CurrentRecord.MusicInfo(true, false, 0), tag.text);
      Assert.Equal(deck.CurrentRecord.MusicInfoLabels(), tagDesc.text);
      // The slider may trail the deck position by up to 0.05 at the moment of the check, but never
      // run ahead of it.
      Assert.InRange(slider.value, deck.Position - 0.05f, deck.Position);
      Assert.StartsWith(slider.value.ToString("#0.0%") + Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(deck.Duration), deckArea.text);

      EngineHost.PressKey(KeyCode.D);
      Assert.True(EngineHost.RunUntil(() => deck.isAudioPlaying && deck.CurrentRecord.Title == "Gui Two", 2f));
      EngineHost.RunFor(Constants.PLAY_CALL_SPEED);
      EngineHost.PressKey(KeyCode.A);
      Assert.True(EngineHost.RunUntil(() => deck.isAudioPlaying && deck.CurrentRecord.Title == "Gui One", 2f));
      EngineHost.RunFor(0.5f);

      EngineHost.PressKey(KeyCode.W);
      // After stop the GUI returns to its idle state: the image is the blue it had before playing
      // and the tag and error texts are empty.
      Assert.True(EngineHost.RunUntil(() => !deck.isPlayback, 1f));
      Assert.True(play.gameObject.activeSelf);
      Assert.False(stop.gameObject.activeSelf);
      Assert.Equal(new Color(0f, 0f, 1f, 1f), image.color);
      Assert.Equal(Constants.TEXT_STOPPED, tagDesc.text);
      Assert.Equal(string.Empty, tag.text);
      Assert.Equal(string.Empty, error.text);

      // The totals are checked only after 1.1 s more; S, D and A each started a record, hence
      // played + 3.
      EngineHost.RunFor(1.1f);
      Assert.Equal(played + 3, Context.TotalRecordsPlayed);
      Assert.Equal(Context.TotalRecordsPlayed.ToString(), total.text);
      Assert.Equal(BaseHelper.FormatSecondsToHourMinSec(Context.TotalPlayTime), time.text);
   }

   [Fact]
   public void GUIPlaySingleFile_ShowsErrorThenPlaysTheFile()
   {
      // With the play and stop buttons wired straight to the deck there is no set to wait for, so
      // play is usable at once.
      Turntable deck = TestSupport.Add<Turntable>();
      Button play = button("Play", deck.Play), stop = button("Stop", deck.Stop);
      Slider slider = new GameObject("Slider").AddComponent<Slider>();
      Text tagDesc = text("TagDesc"), tag = text("Tag"), error = text("Error");
      GUIPlaySingleFile gui = TestSupport.Add<GUIPlaySingleFile>(g => { g.Player = deck; g.PlayButton = play; g.StopButton = stop; g.Position = slider; g.TagAreaDesc = tagDesc; g.TagArea = tag; g.ErrorText = error; });
      Assert.True(play.interactable);

      // The missing file sits in a new empty folder; playing it fills the error text while the
      // status stays at the stopped text.
      gui.SetFilepath(Path.Combine(TestSupport.NewTempDir(), "gui_missing.mp3"));
      play.onClick.Invoke();
      Assert.True(EngineHost.RunUntil(() => error.text.Length > 0, 2f));
      Assert.Equal(Constants.TEXT_STOPPED, tagDesc.text);

      gui.SetFilepath(TestSupport.Data("gui_one.mp3"));
      // A valid file clears the earlier error text once playback starts.
      play.onClick.Invoke();
      Assert.True(EngineHost.RunUntil(() => deck.isAudioPlaying, 2f));
      Assert.Equal(string.Empty, error.text);
      Assert.True(stop.gameObject.activeSelf);
      Assert.Equal(deck.CurrentRecord.MusicInfo(true, false, 0), tag.text);

      // The short file plays to its end within 3 s; the slider ends above 0.9 and play shows
      // again.
      Assert.True(EngineHost.RunUntil(() => !deck.isPlayback, 3f));
      Assert.True(slider.value > 0.9f);
      Assert.True(play.gameObject.activeSelf);
      Assert.Equal(Constants.TEXT_STOPPED, tagDesc.text);
   }

   [Fact]
   public void TestAllRecords_WritesTheFailingRecords()
   {
      // One existing and one missing file, so the error file must list only the missing one.
      string dir = TestSupport.NewTempDir(), errors = Path.Combine(dir, "errors.txt");
      string missing = Path.Combine(dir, "gui_missing.mp3");
      RecordProviderFile provider = TestSupport.Add<RecordProviderFile>(p => p.Files = new List<string> { TestSupport.Data("gui_one.mp3"), missing });
      RecordSet set = TestSupport.Add<RecordSet>(s => s.RecordProviders = new BaseRecordProvider[] { provider });
      Turntable deck = TestSupport.Add<Turntable>();
      List<string> started = new List<string>();
      deck.OnAudioStart += r => started.Add(r.FilePath);
      TestSupport.Add<TestAllRecords>(t => { t.Codec = Constants.DEFAULT_CODEC_MP3_WINDOWS; t.Player = deck; t.Set = set; t.ErrorFilePath = errors; });

      // Twelve seconds are enough for TestAllRecords to try both records and stop the deck.
      EngineHost.RunFor(12f);

      // Only the existing file ever raised OnAudioStart; the missing one reached the error file
      // instead.
      Assert.Equal(new[] { TestSupport.Data("gui_one.mp3") }, started);
      string[] lines = File.ReadAllLines(errors);
      Assert.Single(lines);
      Assert.Contains("gui_missing.mp3", lines[0]);
      Assert.False(deck.isPlayback);
   }

   [Fact]
   public void RecordProviderController_LocksControlsUntilProviderReports()
   {
      string dir1 = TestSupport.NewTempDir(), dir2 = TestSupport.NewTempDir();
      File.Copy(TestSupport.Data("gui_one.mp3"), Path.Combine(dir1, "gui_one.mp3"));
      File.Copy(TestSupport.Data("gui_two.mp3"), Path.Combine(dir2, "gui_two.mp3"));
      // The provider wakes after the controller has started, so a fast first scan cannot report before the lock.
      GameObject providerObject = new GameObject("Provider");
      providerObject.SetActive(false);
      // The uid is set before the provider starts, while its object is still inactive.
      RecordProviderPath provider = providerObject.AddComponent<RecordProviderPath>();
      provider.uid = "gui";
      provider.Path = dir1;
      Button b = button("Button");
      b.image.color = new Color(0f, 1f, 0f, 1f);
      Text label = text("Label");
      InputField path = field();
      RecordProviderController ctrl = TestSupport.Add<RecordProviderController>(c => { c.Provider = provider; c.Button = b; c.ButtonText = label; c.Path = path; });
      // One frame after start the controller has locked the button, shows the path in the label
      // and hides the path field.
      EngineHost.Step();
      Assert.False(b.interactable);
      Assert.StartsWith(dir1, label.text);
      Assert.False(path.gameObject.activeSelf);
      // Activating the object starts the scan; the button unlocks only after the provider has
      // reported its records.
      providerObject.SetActive(true);
      Assert.True(TestSupport.Until(() => b.interactable));
      Assert.Single(provider.Records);

      // Setting a new path locks both the button and the field and recolours the button until the
      // rescan finishes; afterwards the button is green again and the field white.
      ctrl.SetPath(dir2);
      Assert.False(b.interactable || path.interactable);
      Assert.NotEqual(new Color(0f, 1f, 0f, 1f), b.image.color);
      Assert.True(TestSupport.Until(() => b.interactable && path.interactable));
      Assert.Equal(new Color(0f, 1f, 0f, 1f), b.image.color);
      Assert.Equal(Color.white, path.image.color);
      Assert.Equal("Gui Two", provider.Records[0].Title);

      // SelectPath reads dir1 from the console, relabels the button and rescans, so the records
      // switch back to Gui One.
      choose(dir1, ctrl.SelectPath);
      Assert.StartsWith(dir1, label.text);
      Assert.False(b.interactable);
      Assert.True(TestSupport.Until(() => b.interactable));
      Assert.Equal("Gui One", provider.Records[0].Title);

      string db = Path.Combine(persistent, "saved.djdb");
      // The database is saved under the test's persistent folder and the records are cleared, so a
      // count of one can only come from loading it.
      provider.SaveDB(db);
      provider.Records.Clear();
      // An empty answer is given first; only the later call with the file path is checked, through
      // the record count.
      choose("", ctrl.SelectDB);
      choose(db, ctrl.SelectDB);
      Assert.True(TestSupport.Until(() => provider.Records.Count == 1));
      Assert.Equal("Gui One", provider.Records[0].Title);
   }

   [Fact]
   public void RecordProviderControllerPlaylist_LocksControlsUntilProviderReports()
   {
      string dir = TestSupport.NewTempDir();
      string m3u = Path.Combine(dir, "gui.m3u"), pls = Path.Combine(dir, "gui.pls");
      // Each playlist holds one entry, so one record shows which playlist was read.
      File.WriteAllText(m3u, "#EXTM3U\n#EXTINF:2,gui_one\n" + TestSupport.Data("gui_one.mp3") + "\n");
      File.WriteAllText(pls, "[playlist]\nFile1=" + TestSupport.Data("gui_two.mp3") + "\nTitle1=gui_two\nLength1=2\nNumberOfEntries=1\nVersion=2\n");
      // UseDatabase is off, so the records always come from the playlist text rather than from an
      // earlier save.
      RecordProviderPlaylist provider = TestSupport.Add<RecordProviderPlaylist>(p => { p.uid = "gui"; p.URL = "file://" + m3u; p.UseDatabase = false; });
      Button b = button("Button");
      Text label = text("Label");
      InputField url = field();
      RecordProviderControllerPlaylist ctrl = TestSupport.Add<RecordProviderControllerPlaylist>(c => { c.Provider = provider; c.Button = b; c.ButtonText = label; c.Url = url; });
      // As with the path controller, the first frame locks the button and shows the URL as its
      // label.
      EngineHost.Step();
      Assert.False(b.interactable);
      Assert.Equal("file://" + m3u, label.text);
      Assert.True(EngineHost.RunUntil(() => b.interactable, 5f));
      Assert.Single(provider.Records);

      // A new URL locks both the button and the URL field until the PLS file has been read.
      ctrl.SetUrl("file://" + pls);
      Assert.False(b.interactable || url.interactable);
      Assert.True(EngineHost.RunUntil(() => b.interactable && url.interactable, 5f));
      Assert.Equal(TestSupport.Data("gui_two.mp3"), provider.Records[0].FilePath);

      string missing = "file://" + Path.Combine(dir, "gui_missing.m3u");
      // Even a URL whose file does not exist relabels the button, locks it, and unlocks it again
      // once loading ends.
      choose(missing, ctrl.SelectUrl);
      Assert.Equal(missing, label.text);
      Assert.False(b.interactable);
      Assert.True(EngineHost.RunUntil(() => b.interactable, 5f));

      string db = Path.Combine(persistent, "saved.djdb");
      // The M3U list is loaded again before saving, so the database holds the gui_one record that
      // is checked after SelectDB.
      ctrl.SetUrl("file://" + m3u);
      Assert.True(EngineHost.RunUntil(() => provider.Records.Count == 1, 5f));
      provider.SaveDB(db);
      provider.Records.Clear();
      choose(db, ctrl.SelectDB);
      Assert.True(EngineHost.RunUntil(() => provider.Records.Count == 1, 5f));
      Assert.Equal(TestSupport.Data("gui_one.mp3"), provider.Records[0].FilePath);
   }
}
